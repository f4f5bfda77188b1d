using TMPro;
using UnityEngine;

/// <summary>A small notice shown on a level row (e.g. moderator feedback).</summary>
public class ElementNotification : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI label;

    public void PopulateNotificationInfo(string message)
    {
        if (label != null) label.SetText(message);
        gameObject.SetActive(!string.IsNullOrEmpty(message));
    }
}
