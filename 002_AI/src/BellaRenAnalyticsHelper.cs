/*
 * Gives UI elements public methods to call that each send one fixed analytics trigger or Game
 * Analytics event.
 */
using UnityEngine;

public class BellaRenAnalyticsHelper : MonoBehaviour {
	public void QuickMatchExitMenu() {
		BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.QuickMatchExitMenu);
	}

	public void PlayBuildMenuExitMenu() {
		BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.PlayBuildExitMenu);
	}

	public void FlightButtonPressed() {
		UGen.GALogEvent("BuildTapFly");
	}
}
