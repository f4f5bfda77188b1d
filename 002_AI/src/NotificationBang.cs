/*
 * Drives a notification badge that shows either an alert marker or a count. ShowAlert and
 * TryShowCount set the _showAlert and _showCount flags and switch the matching object groups, and
 * an alert takes priority over a count. Every object toggle also requires the badge's own
 * GameObject to be active. Enabling the badge re-applies the alert objects and disabling it hides
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
#pragma warning disable 0649

public class NotificationBang : MonoBehaviour
{
    //
    // Public Methods
    //
    public bool IsShowingAlert { get { return _showAlert; } }

    //
    // Messages
    //
    private void Awake()
    {
        // Each badge adds itself to a list shared by all instances; the Contains check prevents
        // duplicates.
        if (!bangList.Contains(this)) bangList.Add(this);
    }

    private void OnEnable()
    {
        ShowAlertObjects(_showAlert);
    }

    private void OnDisable()
    {
        ShowAlertObjects(false);
    }

    //
    // Other Methods
    //
    internal void ShowAlert(bool value)
    {
        _showAlert = value;
        ShowAlertObjects(_showAlert);
        // Count objects appear only when no alert is shown and a count was requested, so clearing
        // the alert brings back an earlier count.
        ShowCountObjects(!_showAlert && _showCount);
    }

    internal void TryShowCount(int count)
    {
        if (_components.countText != null)
        {
            // With clamping on, anything above 9 reads "9+", e.g. 12 shows as "9+" while 9 stays
            // "9".
            _components.countText.text = _clampCount && count > 9 ? CLAMPED_COUNT_STRING : $"{count}";
        }
        // A count of 0 marks the count as shown only when _hideIfCountZero is unset; negative counts
        // never do.
        _showCount = count > 0 || (count == 0 && !_hideIfCountZero);
        ShowCountObjects(_showCount);
        // A count hides the alert objects but leaves _showAlert set, so IsShowingAlert still
        // reports true and OnEnable brings the alert back.
        ShowAlertObjects(false);
    }

    void ShowCountObjects(bool value)
    {
        foreach (var go in _components.countGameObjects)
        {
            // Objects stay hidden while the badge itself is inactive, and OnEnable restores only
            // the alert objects, not these.
            if (go != null) go.SetActive(value && gameObject.activeSelf);
        }
    }

    void ShowAlertObjects(bool value)
    {
        foreach (var go in _components.alertGameObjects)
        {
            go.SetActive(value && gameObject.activeSelf);
        }
    }

    void SuppressLowPriortyAlerts()
    {
        if (!_showAlert) return;

        int smallestPriority = 999;

        foreach (NotificationBang bang in bangList)
        {
            if (bang.IsShowingAlert && bang.Priority < smallestPriority)
            {
                smallestPriority = bang.Priority;
            }
            bang.ShowAlertObjects(false);
        }

        foreach (NotificationBang bang in bangList)
        {
            if (bang.IsShowingAlert)
            {
                bang.ShowAlertObjects(bang.Priority == smallestPriority);
            }
        }
    }

    //
    // SETUP
    //
    public int Priority = 1;
    [SerializeField] private bool _clampCount = false;
    [SerializeField] private bool _hideIfCountZero = false;
    private const string CLAMPED_COUNT_STRING = "9+";

    private bool _showCount = false;
    private bool _showAlert = false;
    [SerializeField] private Components _components;
    private static List<NotificationBang> bangList = new List<NotificationBang>();

    [System.Serializable]
    class Components
    {
        [SerializeField] internal TextMeshProUGUI countText;
        [SerializeField] internal GameObject[] alertGameObjects;
        [SerializeField] internal GameObject[] countGameObjects;
    }
}
