/*
 * Drives the matchmaking queue panel. Open labels the panel and shows it, SetState swaps which of
 * three stage objects is visible, and UpdatePortraits fills portrait slots for matched players and
 * reports how many slots remain. While the active flag is set, Update hides the container whenever
 * any window is open and shows it otherwise. Leaving goes through UE_ExitQueue, which exits
 * directly in solo play or opens a confirmation dialog. Exiting stops matchmaking, resets the
 * party queue for a party leader, and hides the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class MatchQueue : SingleMonoBehaviourAuto<MatchQueue>
{
  [SerializeField] private Components _components;
  [SerializeField] private Data _data = new Data();
  [SerializeField] private QueuedPortrait _portraits;

  [System.Serializable] private class Components
  {
    [SerializeField] internal GameObject container;
    [SerializeField] internal TextMeshProUGUI queuedLabel;
    [SerializeField] internal TextMeshProUGUI searchingLabel;
    [SerializeField] internal TextMeshProUGUI launchingLabel;
    [SerializeField] internal GameObject exitButton;
    [SerializeField] internal GameObject matchQueued, matchSearching, matchLaunching;
  }

  [System.Serializable] private class Data
  {
    /// <summary>
    /// Set by Show. Unlike isActive, it stays true while Update temporarily hides the container
    /// behind an open window.
    /// </summary>
    internal bool active;
  }

  [System.Serializable] private class QueuedPortrait
  {
    [SerializeField] internal Image[] matchedPortraits;
  }

  public enum QueueState { Queued, Searching, Launching }

  /// <summary>
  /// Reads the container's own active state, so it is false while an open window hides the panel
  /// even if the queue is still running.
  /// </summary>
  internal bool isActive => _components.container.activeSelf;

  private void Update()
  {
    if (!_data.active) return;

    _components.container.gameObject.SetActive(!WindowManager.hasAnyOpenWindow);
    UpdateQueueDuration();
  }

  private void UpdateQueueDuration() { }

  internal void Open(string gametypeName, bool reset = true)
  {
    // With reset false, a queue that is already running is left untouched and keeps its current
    // stage and labels; with reset true the panel is shown again and returned to Queued.
    if (!reset && _data.active) return;

    Show(true);

    _components.queuedLabel.text = $"QUEUED FOR {gametypeName}";
    _components.launchingLabel.text = $"LAUNCHING {gametypeName}";
  }

  /// <summary>
  /// Every call, including a hide, resets the stage to Queued and recomputes exit button visibility
  /// before refreshing the UI.
  /// </summary>
  internal void Show(bool value)
  {
    _data.active = value;
    _components.container.SetActive(value);
    SetState(QueueState.Queued);

    // The exit button stays hidden only while the NUX flow is active and its PlayAssociation2
    // target is not completed; UE_ExitQueue applies the same test.
    _components.exitButton.SetActive(!NUXManager.instance.isActive || NUXManager.instance.HasCompletedTarget(NUXTarget.PlayAssociation2));

    UIManager.Refresh();
  }

  /// <summary>
  /// Exactly one of the three stage objects ends up active; any value other than Launching or
  /// Searching shows the Queued object.
  /// </summary>
  public void SetState(QueueState state)
  {
    if (state == QueueState.Launching)
    {
      _components.matchQueued.SetActive(false);
      _components.matchSearching.SetActive(false);
      _components.matchLaunching.SetActive(true);
    }
    else if (state == QueueState.Searching)
    {
      _components.matchQueued.SetActive(false);
      _components.matchSearching.SetActive(true);
      _components.matchLaunching.SetActive(false);
    }
    else
    {
      _components.matchQueued.SetActive(true);
      _components.matchSearching.SetActive(false);
      _components.matchLaunching.SetActive(false);
    }
  }

  internal void UpdatePortraits(List<UI.Systems.Social.Profile.ProfileData> matchedProfiles)
  {
    // Slots beyond the number of matched profiles are hidden and their sprites cleared, so earlier
    // avatars do not reappear.
    for (int i = 0; i < _portraits.matchedPortraits.Length; i++)
    {
        if (matchedProfiles.Count > i)
        {
            _portraits.matchedPortraits[i].gameObject.SetActive(true);

            // Captured in a local so the callback sets the sprite on this slot rather than on
            // whatever slot i points to when the callback runs.
            UnityEngine.UI.Image img = _portraits.matchedPortraits[i];

            matchedProfiles[i].GetAvatarImage((s) => { img.sprite = s; });
        }
        else
        {
            _portraits.matchedPortraits[i].gameObject.SetActive(false);
            _portraits.matchedPortraits[i].sprite = null;
        }
    }

    // With 4 slots and 1 profile this reads "Looking for 3 more players"; more profiles than slots
    // gives a negative count.
    int amountOfPortraitsLeft = _portraits.matchedPortraits.Length - matchedProfiles.Count;
    _components.searchingLabel.SetText($"Looking for {amountOfPortraitsLeft} more players");
  }

  /// <summary>
  /// Same slot logic as the profile overload, but keyed by ugids, with each slot's image handed to
  /// AvatarPortraitCache.Get to fill.
  /// </summary>
  internal void UpdatePortraits(int[] ugids)
  {
    for (int i = 0; i < _portraits.matchedPortraits.Length; i++)
    {
        if (ugids.Length > i)
        {
            _portraits.matchedPortraits[i].gameObject.SetActive(true);
            AvatarPortraitCache.Get(ugids[i], _portraits.matchedPortraits[i]);
        }
        else
        {
            _portraits.matchedPortraits[i].gameObject.SetActive(false);
            _portraits.matchedPortraits[i].sprite = null;
        }
    }

    int amountOfPortraitsLeft = _portraits.matchedPortraits.Length - ugids.Length;
    _components.searchingLabel.SetText($"Looking for {amountOfPortraitsLeft} more players");
}

  /// <summary>
  /// Does nothing while the same NUX condition that hides the exit button in Show holds.
  /// </summary>
  public void UE_ExitQueue()
  {
    //Disable with NUX
    if (NUXManager.instance.isActive && !NUXManager.instance.HasCompletedTarget(NUXTarget.PlayAssociation2))
      return;

    if (NetworkManager.soloPlay)
    {
      OnExit();
    }
    else
    {
      // In networked play OnExit is not called here; it is handed to the dialog as its callback.
      SingleModalContent<DialogBox>.instance.Open(
          "LEAVE QUEUE?",
          OnExit,
          "LEAVE QUEUE",
          null,
          "",
          false);
      SingleModalContent<DialogBox>.instance.UseSecondaryText(
        "Your position in the queue will be lost; are you sure?");
    }
  }

  /// <summary>
  /// Stops matchmaking first. Then, only when a party exists and the local ugid is its leader,
  /// resets the party queue event, and finally hides the panel through Exit.
  /// </summary>
  private void OnExit()
  {
    NetworkManager.StopMatchmaking();

    if(UI.Systems.Social.PartyManager.instance.PartyExists && UI.Systems.Social.PartyManager.instance.LeaderUgid == LoginManager.ugid) {
        UI.Systems.Social.PartyManager.instance.ResetPartyQueueEvent();
    }

    Exit();
  }

  /// <summary>
  /// Callable on its own to hide the panel without stopping matchmaking; it cancels any delayed
  /// quick match on the play terminal and then calls Show(false).
  /// </summary>
  internal void Exit()
  {
    SingleWindow<PlayTerminal>.instance.StopDelayedQuickMatch();

    Show(false);
  }
}
