/*
 * Fills one activity row with an event label, a 12-hour time, a short date and a points value, and
 * can tint the row's background. The short overload sets only the event label and leaves the time,
 * date and points texts as they were. The full overload appends a point abbreviation chosen by the
 * force factor type, using strings set in the inspector.
 */
using System;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForceFactorActivity : MonoBehaviour
{
    #region Component

    [Serializable]
    private class Components
    {
        [SerializeField]
        internal TextMeshProUGUI eventText;

        [SerializeField]
        internal TextMeshProUGUI timeText;
        
        [SerializeField]
        internal TextMeshProUGUI dateText;
        
        [SerializeField]
        internal TextMeshProUGUI pointsText;

        [SerializeField]
        internal Graphic backgroundGraphic;
    }

    [SerializeField]
    private Components _components;

    #endregion
    
    #region Dynamic
    
    [Serializable]
    private class Dynamics
    {
        [SerializeField]
        internal string playPointAbbreviation;

        [SerializeField]
        internal string buildPointAbbreviation;

        [SerializeField]
        internal string citizenPointAbbreviation;
    }

    [SerializeField]
    private Dynamics _dynamics;

    #endregion
    
    internal void Populate(string eventText)
    {
        _components.eventText.text = eventText;
    }

    internal void Populate(string eventText, DateTime dateTime, int points, ForceFactorType forceFactorType)
    {
        _components.eventText.text = eventText;
        // The "hh:mm tt" format gives a zero-padded 12-hour clock with an AM/PM designator, so
        // 14:05 shows as "02:05 PM" in an English culture. The date line follows the current
        // culture's short date pattern.
        _components.timeText.text = dateTime.ToString("hh:mm tt");
        _components.dateText.text = dateTime.ToShortDateString();
        // Always prefixed with "+", for example 25 points of type Build with abbreviation "BP"
        // gives "+25BP".
        _components.pointsText.text = $"+{points}{GetAbbreviation(forceFactorType)}";
    }

    /// <summary>
    /// Types not matched by a case get an empty string, so the points text is then just "+" and the
    /// number.
    /// </summary>
    private string GetAbbreviation(ForceFactorType forceFactorType)
    {
        switch (forceFactorType)
        {
            case ForceFactorType.Build:
                return _dynamics.buildPointAbbreviation;
            case ForceFactorType.Play:    
                return _dynamics.playPointAbbreviation;
            case ForceFactorType.Citizen:   
                return _dynamics.citizenPointAbbreviation;
            default:   
                return string.Empty;
        }
    }

    internal void SetColor(Color color)
    {
        _components.backgroundGraphic.color = color;
    }
}
