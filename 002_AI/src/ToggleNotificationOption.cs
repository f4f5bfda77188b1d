/*
 * Each frame shows the option only while NotificationManager reports notifications.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleNotificationOption : MonoBehaviour
{
    public GameObject notificationOption;

    private void Update()
    {
        notificationOption.SetActive(SingleMonoBehaviour<NotificationManager>.instance.HasNotifications());
    }
}
