/*
 * Window that shows end-of-week leaderboard rewards. Populate hands a reward to the matching child
 * element and marks the window as queued. TryShow pushes the window only while it is queued and
 * the login calendar is not active, and clears the flag so it shows once. UE_Claim pops the window
 * and then raises onClaim.
 */
using Daldatec;
using System;
using UnityEngine;
using UnityEngine.Events;

internal sealed class OutpostMiniGameEndOfWeek : SingleWindow<OutpostMiniGameEndOfWeek> {
  [Serializable]
  private class Components {
    [SerializeField] internal GameObject container;
    [SerializeField] internal OutpostMiniGameEndOfWeekElement[] outpostMiniGameEndOfWeekElements;
  }

  [Serializable]
  private class Events {
    [SerializeField] internal UnityEvent onClaim;
  }

  private class Data {
    internal bool queuedForDisplay;
  }

  [SerializeField] Components _components;
  [SerializeField] Events _events;

  Data _data = new Data();

  // API
  internal void Populate(LeaderboardReward leaderboardReward) {
    string outpost = string.Empty;
    string metric = string.Empty;
    OutpostMiniGameEndOfWeekElement endOfWeekElement = Array.Find<OutpostMiniGameEndOfWeekElement>(_components.outpostMiniGameEndOfWeekElements,
      p => p.outpost == outpost && p.metric == metric);

    // If no element matches, nothing is queued and TryShow keeps returning false.
    if (endOfWeekElement == null) {
      return;
    }

    endOfWeekElement.Populate(leaderboardReward);
    _data.queuedForDisplay = true;
  }

  internal bool TryShow() {
    if (!_data.queuedForDisplay) return false;
    // Waits while the login calendar is showing. The flag stays set so a later TryShow call can
    // still show the window.
    if (LoginCalendar.instance.isActiveAndEnabled) return false;
    
    _data.queuedForDisplay = false;
    Push(false);
    return true;
  }

  // UnityEvent
  public void UE_Claim() {
    Pop();
    _events.onClaim.Invoke();
  }
}
