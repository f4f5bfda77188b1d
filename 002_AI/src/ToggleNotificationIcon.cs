/*
 * Each frame shows the icon only while the label reads exactly "Notifications".
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleNotificationIcon : MonoBehaviour
{
    public GameObject notificationIcon;
    public TextMeshProUGUI currentText;

    void Update()
    {
        notificationIcon.SetActive(currentText.text.Equals("Notifications"));
    }
}
