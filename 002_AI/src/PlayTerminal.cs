/*
 * Runs the play menu that turns a chosen game mode into a matchmaking request. Item clicks flow
 * through Select, which records the chosen MatchmakingType and shows the queue button, and
 * UE_Queue then routes that type to a queue method. Each queue method closes the terminal if it is
 * open, then starts matchmaking for the local player, asks the party to queue, or, for a party
 * leader, looks up the party's highest skill before queueing and signalling the party. The
 * openedFromPortal flag, set by the Open entry points and cleared by Push, picks which analytics
 * event names are logged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

using Photon.Pun;
using Photon.Realtime;

using EvviNex.TRoutines;
using u;

using UI.Systems.Social;
using Testing.Pelvidex;

public class PlayTerminal : SingleWindow<PlayTerminal> {
    #region helper classes

    [Serializable]
    private class Components {
        [SerializeField] internal ScrollRect scrollRect;
        [SerializeField] internal GameObject rankedTutorial;
        [SerializeField] internal GameObject raceBang;
        [SerializeField] internal List<PlayTerminalItem> playTerminalItems;
        [SerializeField] internal PlayTerminalItem firstSelectedItem;
        [SerializeField] internal TextMeshProUGUI buttonText;
        [SerializeField] internal TextMeshProUGUI descriptionText;
        [SerializeField] internal GameObject button;
        [SerializeField] internal GameObject battlePVPButton;
        [SerializeField] internal GameObject battleSoloButton;
        [SerializeField] internal GameObject racePVPButton;
        [SerializeField] internal GameObject raceSoloButton;
    }

    /// <summary>
    /// Holds the current selection; None means nothing is selected, and UE_Queue's switch has no
    /// case for it.
    /// </summary>
    private class Data {
        internal MatchmakingType matchmakingType;
    }

    [Serializable]
    private class UnityEvents {
        [SerializeField] internal UnityEvent onSelect;
    }

    #endregion

    [SerializeField] private Components _components;
    [SerializeField] private UnityEvents _unityEvents;

    private Data _data = new Data();

    /// <summary>
    /// Pool that MatchMakeRandom draws from without replacement; _randomScopeActive is the draining
    /// copy, refilled from this list when empty.
    /// </summary>
    private List<Action> _randomScopeDefault = new List<Action>();
    private List<Action> _randomScopeActive;

    private bool openedFromPortal;
    private bool openedFromOvermap;

    protected override void Awake() {
        base.Awake();

        // Replaces the field's initial empty list. Rampage and Infection both forward to
        // QueueBattle, so three of the four entries queue a battle and one queues a race.
        _randomScopeDefault = new List<Action>() {
            () => QueueBattle(true),
            () => QueueRace(true),
            () => QueueRampage(true),
            () => QueueInfection(true),
        };
    }

    protected override void OnEnable() {
        base.OnEnable();
        UE_HideRankedTutorial();

        _components.button.gameObject.SetActive(false);
        _components.descriptionText.gameObject.SetActive(false);
        foreach (var playTerminalItem in _components.playTerminalItems) {
            // Every item returns to its unselected state and the selection resets to None, so the
            // first press after enabling is never discarded as redundant by Select.
            playTerminalItem.Revert();
        }
        _data.matchmakingType = MatchmakingType.None;

        // Both race buttons appear only once the movement outpost is unlocked.
        _components.racePVPButton.SetActive(ProgressionFeatureManager.CheckIfOutpostUnlocked(OvermapOutpostType.Movement));
        _components.raceSoloButton.SetActive(ProgressionFeatureManager.CheckIfOutpostUnlocked(OvermapOutpostType.Movement));
    }

    public void OpenFromPortal() {
        openedFromPortal = true;
        openedFromOvermap = false;
        // Outposts pick their own mode; anywhere else a portal starts a solo battle.
        if (GameStateManager.IsMovementOutpost) {
            QueueRace();
        } else if (GameStateManager.IsPvPOutpost) {
            QueueBattle();
        } else {
            QueueBattle(false, true);
        }
    }

    public void OpenFromOvermap() {
        openedFromPortal = false;
        openedFromOvermap = true;
        // The overmap entry always queues a race, whatever the current outpost.
        QueueRace();
    }

    public void OpenFromQuickMenu() {
        openedFromPortal = false;
        openedFromOvermap = false;
        if (GameStateManager.IsMovementOutpost) {
            QueueRace();
        } else if (GameStateManager.IsPvPOutpost) {
            QueueBattle();
        } else {
            QueueBattle(false, true);
        }
    }

    public override void Push(bool isModal = false) {
        // Clearing both flags here means queues started from the terminal's own buttons log the
        // quick-menu event names rather than the portal ones.
        openedFromPortal = false;
        openedFromOvermap = false;
        base.Push(isModal);
        _components.scrollRect.horizontalNormalizedPosition = 0;
        // Forces a layout rebuild after the scroll reset so the first item is selected against the
        // updated layout.
        Canvas.ForceUpdateCanvases();
        _components.firstSelectedItem.Select();
    }

    public override void Pop() {
        // The null-conditional calls skip the overmap restore when no OvermapManager instance
        // exists; the overmap is hidden before the window itself pops.
        PersistantSingletonMonobehaviour<OvermapManager>.instance?.SetCurrentOutpostToCurrentOvermapNodeSelected();
        PersistantSingletonMonobehaviour<OvermapManager>.instance?.OvermapView?.QuickPlayNode?.EnableOvermapNode();
        if (OvermapManager.IsOverMapVisible) {
            PersistantSingletonMonobehaviour<OvermapManager>.instance.Hide();
        }
        base.Pop();
    }

    /// <summary>
    /// Lets the queue methods be called whether or not the terminal is on screen, as from a portal
    /// or the delayed routine.
    /// </summary>
    private void PopIfOpen() {
        if (IsOpen) {
            Pop();
        }
    }

    #region Playground Quick Play (Nodeator)

    public void UE_QueuePlayground() {
        QueueBattle();
    }

    // Start Quick Match delayed: Parameter delayTime is default to 3 seconds
    internal void DelayStartQuickMatch() {
        // The routine handle is kept so StopDelayedQuickMatch can cancel it during the wait.
        delayRoutine = TRoutine.Start(DelayStartQuickMatchRoutine(3));
    }

    internal void DelayStartQuickMatch(float delayTime) {
        delayRoutine = TRoutine.Start(DelayStartQuickMatchRoutine(delayTime));
    }

    internal void StopDelayedQuickMatch() {
        delayRoutine.Stop();
        delayRoutine = TRoutine.Null;
    }

    private TRoutine delayRoutine = TRoutine.Null;
    /// <summary>
    /// Shows the quick-play queue window immediately, then after delayTime seconds runs the portal
    /// entry, which picks a mode by the current outpost.
    /// </summary>
    private IEnumerator DelayStartQuickMatchRoutine(float delayTime = 3) {
        SingleMonoBehaviourAuto<MatchQueue>.instance.Open("quick play");
        yield return new WaitForSeconds(delayTime);
        OpenFromPortal();
    }

    #endregion

    public void UE_QueueQuickPlay() {
        QueueBattle();
    }

    private void LogQueueBattleEvents() {
        if (openedFromPortal) {
            UGen.GALogEvent("PortalPlayBattle");
            UGen.GALogEventWithCondition("D0PortalPlayBattle", LoginManager.IsD0);
        } else {
            UGen.GALogEvent("QMenu_Battle");
            UGen.GALogEventWithCondition("D0QMenu_Battle", LoginManager.IsD0);
            // The tutorial event fires only for players with no recorded matches.
            if (LoginManager.player.matches < 1) {
                UGen.GALogTutEvent("tut_BattleQueue");
            }
        }
    }

    public void QueueBattle(bool quick = false, bool solo = false) {
        PopIfOpen();
        SingleMonoBehaviour<NPCManager>.instance.StopAutoSpeak();

        // Three paths: a solo request or no party uses the player's own skill; a party member who
        // is not leader only asks the party to queue with code "b" and starts no matchmaking here;
        // the leader fetches the party's highest skill asynchronously, and logging, matchmaking
        // and the party signal all happen inside that callback.
        if (solo || !PartyManager.instance.PartyExists) {
            LogQueueBattleEvents();
            // The prefix comes from the time-trial start mode and this player's skill; solo is
            // passed through, and the third argument is true only on this path.
            char queuePrefix = NetworkManager.GetMatchPrefix(StartMode.timeTrial, LoginManager.GetSkill());
            SingleMonoBehaviourAuto<MatchQueue>.instance.Open("battle");
            NetworkManager.StartMatchmaking(queuePrefix, solo, true);
        } else if (PartyManager.instance.GetMemberStatus(LoginManager.ugid) != BellaRenFirebase.PlayerPartyMemberStatus.Leader) {
            PartyManager.instance.RequestPartyQueue("b");
            SingleWindow<GroupSuggestionPrompt>.instance.ShowSent();
        } else {
            BellaRenFirebase.GetPartyPlayerHighestSkill(PartyManager.instance.PartyId, (ugid,skill) => {
                LogQueueBattleEvents();
                char queuePrefix = NetworkManager.GetMatchPrefix(StartMode.timeTrial, skill);
                SingleMonoBehaviourAuto<MatchQueue>.instance.Open("battle");
                NetworkManager.StartMatchmaking(queuePrefix, false, false);
                // The leader's prefix is sent to the party after its own matchmaking has started.
                PartyManager.instance.SignalPartyQueueEvent(queuePrefix);
            });
        }
    }

    /// <summary>
    /// Joins a queue with a prefix supplied by the caller, skipping logging and the skill lookup;
    /// the last two matchmaking arguments match the leader's path.
    /// </summary>
    public void QueuePartyBattle(char queuePrefix) {
        PopIfOpen();
        SingleMonoBehaviour<NPCManager>.instance.StopAutoSpeak();

        SingleMonoBehaviourAuto<MatchQueue>.instance.Open("battle");
        NetworkManager.StartMatchmaking(queuePrefix, false, false);
    }

    private void LogQueueRaceEvents() {
        if (openedFromPortal) {
            UGen.GALogEvent("PortalPlayRace");
            UGen.GALogEventWithCondition("D0PortalPlayRace", LoginManager.IsD0);
        } else {
            // Unlike the battle log, the quick-menu race path logs no D0 or tutorial event.
            UGen.GALogEvent("QMenu_Race");
        }
    }

    /// <summary>
    /// Same three-way split as QueueBattle, using the race start mode and request code "r".
    /// </summary>
    public void QueueRace(bool quick = false, bool solo = false) {
        PopIfOpen();
        SingleMonoBehaviour<NPCManager>.instance.StopAutoSpeak();

        if (solo || !PartyManager.instance.PartyExists) {
            LogQueueRaceEvents();
            char queuePrefix = NetworkManager.GetMatchPrefix(StartMode.race, LoginManager.GetSkill());
            SingleMonoBehaviourAuto<MatchQueue>.instance.Open("race");
            NetworkManager.StartMatchmaking(queuePrefix, solo, true);
        } else if (PartyManager.instance.GetMemberStatus(LoginManager.ugid) != BellaRenFirebase.PlayerPartyMemberStatus.Leader) {
            PartyManager.instance.RequestPartyQueue("r");
            SingleWindow<GroupSuggestionPrompt>.instance.ShowSent();
        } else {
            BellaRenFirebase.GetPartyPlayerHighestSkill(PartyManager.instance.PartyId, (ugid,skill) => {
                LogQueueRaceEvents();
                char queuePrefix = NetworkManager.GetMatchPrefix(StartMode.race, skill);
                SingleMonoBehaviourAuto<MatchQueue>.instance.Open("race");
                NetworkManager.StartMatchmaking(queuePrefix, false, false);
                PartyManager.instance.SignalPartyQueueEvent(queuePrefix);
            });
        }
    }

    public void QueuePartyRace(char queuePrefix) {
        PopIfOpen();
        SingleMonoBehaviour<NPCManager>.instance.StopAutoSpeak();

        SingleMonoBehaviourAuto<MatchQueue>.instance.Open("race");
        NetworkManager.StartMatchmaking(queuePrefix, false, false);
    }

    /// <summary>
    /// Tag, keep-away, infection and rampage all forward to QueueBattle with default arguments,
    /// whatever quick is.
    /// </summary>
    public void QueueTag(bool quick = false) {
        QueueBattle();
    }

    public void QueueKeepAway(bool quick) {
        QueueBattle();
    }

    public void QueueInfection(bool quick = false) {
        QueueBattle();
    }

    public void QueueRampage(bool quick = false) {
        QueueBattle();
    }

    #region Coordinated Effects

    public void UE_ShowRankedTutorial() {
        _components.rankedTutorial.SetActive(true);
    }

    public void UE_HideRankedTutorial() {
        _components.rankedTutorial.SetActive(false);
    }

    #endregion

    #region Interaction

    internal void Select(PlayTerminalItem playTerminalItem, string title, string description, MatchmakingType matchmakingType) {
        // Redundant press: Dismiss!
        if (matchmakingType == _data.matchmakingType) {
            return;
        }

        // We have new data: Selected!
        _unityEvents.onSelect.Invoke();
        _components.button.gameObject.SetActive(true);
        _components.descriptionText.gameObject.SetActive(true);
        // Every other item is subselected; the pressed item is skipped because
        // PlayTerminalItem.Select already marked it selected.
        foreach (var item in _components.playTerminalItems) {
            if (playTerminalItem != item) item.Subselect();
        }
        _data.matchmakingType = matchmakingType;
        _components.buttonText.text = title;
        _components.descriptionText.text = description;
    }

    public void UE_Queue() {
        // Types with no case, including None, leave the terminal untouched.
        switch (_data.matchmakingType) {
            case MatchmakingType.Rampage:      QueueRampage();     break;
            case MatchmakingType.Battle:
                UGen.GALogEvent("PlayBattleTeam");
                UGen.GALogEventWithCondition("D0PlayBattleTeam", LoginManager.IsD0);
                QueueBattle();
                break;
            case MatchmakingType.BattleAI:
                UGen.GALogEvent("PortalPlayBattleAI");
                QueueBattle(false, true);
                break;
            case MatchmakingType.Race:         QueueRace();        break;
            case MatchmakingType.RaceChallenge:
                // Pops here because this branch opens the challenge selector rather than calling a
                // queue method that would pop on its own.
                Pop();
                UGen.GALogEvent("PortalPlayRaceChallenge");
                UGen.GALogEventWithCondition("D0PortalPlayRaceChallenge", LoginManager.IsD0);
                SingleWindow<RaceChallengeSelector>.instance.Push();
                break;
            case MatchmakingType.Infection:    QueueInfection();   break;
            case MatchmakingType.Playground:   UE_QueuePlayground();    break;
            case MatchmakingType.QuickPlay:    UE_QueueQuickPlay();     break;
        }
    }

    /// <summary>
    /// Picks a random mode, waits 4 seconds, and while matchmaking is still running starts a fresh
    /// copy of itself to pick again; each pass issues a new queue request.
    /// </summary>
    IEnumerator MatchQuickMatch() {
        MatchMakeRandom();
        yield return new WaitForSeconds(4);
        if (NetworkManager.isMatchmaking) {
            TRoutine.Start(MatchQuickMatch());
        }
    }

    void MatchMakeRandom() {
        if (_randomScopeActive == null || _randomScopeActive.Count == 0) {
            _randomScopeActive = new List<Action>(_randomScopeDefault);
        }
        // Example: with a full pool of four, each draw removes its entry, so the next three calls
        // choose among three, two and one entries before the pool refills.
        var rng = _randomScopeActive[UnityEngine.Random.Range(0, _randomScopeActive.Count)];
        _randomScopeActive.Remove(rng);
        rng();
    }

    #endregion

    internal void RefreshPlayGateLocks() {
        // Only active scene objects are refreshed, since FindObjectsOfType skips inactive ones by
        // default.
        foreach (QuickPlayPortalBlock qpb in FindObjectsOfType<QuickPlayPortalBlock>()) {
            qpb.RefreshAnimator();
        }
    }
}
