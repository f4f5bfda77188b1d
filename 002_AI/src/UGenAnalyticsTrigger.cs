/*
 * Dispatches the configured analytics trigger when TriggerAnalyticsEvent is called, for example
 * from a UI event.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;

public class UGenAnalyticsTrigger : MonoBehaviour {
    public BellaRenAnalytics.Trigger triggerEvent;
    public void TriggerAnalyticsEvent() {
      BellaRenAnalytics.Dispatch(triggerEvent);
    }
}
