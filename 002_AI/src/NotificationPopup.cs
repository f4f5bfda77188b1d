/*
 * Holds a popup's text field and exposes its CanvasGroup, fetched on each access, for fading.
 */
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;

public class NotificationPopup : MonoBehaviour
{
    [SerializeField] Text msgField;
    public CanvasGroup canvasGroup { get { return GetComponent<CanvasGroup>(); } }

    public void SetText(string msg)
    {
        msgField.text = msg;
    }
}
