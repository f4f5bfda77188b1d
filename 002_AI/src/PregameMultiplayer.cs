/*
 * Drives the pregame window shown before a multiplayer match: loadout icons, level title and
 * author, a game-mode icon, team panels, ready state and the countdown. SetTimer sets the
 * countdown end and the earliest end allowed once everyone is ready. SetMatchInfo starts a
 * coroutine that holds until endTime; after that, the master client invokes the start callback and
 * other clients mark themselves ready. Update redraws the timer label every half second. endTime
 * is shared: CheckReady shortens it, OnTeamChanged extends it when players join, and the coroutine
 * pushes it forward while the match cannot start.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

#region UE Additions
public class PregameMultiplayer : SingleWindow<PregameMultiplayer> {
    internal static int minPlayersToMatchMake;
    internal static int minPlayersToMatchMakeRace;
    /// <summary>
    /// With this at 1, canStartMatch fails only in a match whose player list is empty.
    /// </summary>
    internal const int minPlayersToStartMatch = 1;
    /// <summary>
    /// Seconds after SetTimer before an all-ready lobby may start; it feeds earliestEndTime.
    /// </summary>
    internal static float minTimeToReady;

    /// <summary>
    /// Starts high so the first OnTeamChanged does not count as players joining.
    /// </summary>
    private int cachedPlayerCount = 9999;
    [SerializeField] private Image[] gadgetLoadout;
    [SerializeField] private Image[] gizmoLoadout;
    [SerializeField] private MatchFlowTeamController[] matchTeams;

    [SerializeField] private TextMeshProUGUI levelTitle;
    [SerializeField] private TextMeshProUGUI levelAuthor;
    [SerializeField] private TextMeshProUGUI timerLabel;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private Image[] gameModes;

    [SerializeField] private Button exitButton;
    [SerializeField] private Button readyButton;
    [SerializeField] private TextMeshProUGUI readyButtonText;
    [SerializeField] private CanvasGroup readyCanvasGroup;

    //LoadoutSlide
    [SerializeField] private RectTransform descriptionGroup;
    [SerializeField] private RectTransform loadoutGroup;
    [SerializeField] private GameObject loadoutSlideButton;

    Coroutine matchInfoCoroutine;
    [SerializeField] ToggleGroupObjects selectedRings;
    int defaultLoadoutGroup;

    [NonSerialized] public float endTime;
    float earliestEndTime;
    bool joinedInProgress;
    /// <summary>
    /// float.MaxValue turns the idle timeout off until SetTimer sets it.
    /// </summary>
    float timeoutToLobby = float.MaxValue;

    /// <summary>
    /// dotCount cycles 0–3 for the waiting dots; count adds up time between the half-second label
    /// refreshes.
    /// </summary>
    int dotCount;
    float count;

    bool canStartMatch => !NetworkManager.isMatch || PlayerCharacter.allPlayers.Count >= PregameMultiplayer.minPlayersToStartMatch;

    /// <summary>
    /// Anchored Y positions for the loadout slide: the defaults put the groups back in place, and
    /// the targets are where SlideUpGadgets tweens them.
    /// </summary>
    const float defaultDescriptionPos = 0;
    const float defaultLoadoutPos = 344;
    const float targetDescriptionPos = 114;
    const float targetLoadoutPos = 684;
    /// <summary>
    /// Seconds after SetTimer before Update sends the player back to the pre-lobby.
    /// </summary>
    const float timeBeforeBootToLobby = 300;

    public void SetTimer(float _endTime) {
        // Records whether the destruction state was already active when the timer was set; Update
        // then shows the in-progress label instead of a countdown.
        joinedInProgress = GameStateManager.isStateDestruction;
        // The exit button is offered only after the NUX target is completed or once the player has
        // played more than one match.
        exitButton.gameObject.SetActive(PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation2) || LoginManager.player.matches > 1);
        endTime = _endTime;
        // 0 lets CheckReady start at once for in-progress joins, single quick matches and solo
        // play; otherwise, e.g. with minTimeToReady 10 at Time.time 100, it is 110.
        earliestEndTime = joinedInProgress || ScoreManager.allowSingleQM || NetworkManager.soloPlay ? 0 : Time.time + minTimeToReady;
        timeoutToLobby = Time.time + timeBeforeBootToLobby;

        if (NetworkManager.soloPlay)
            SingleMonoBehaviour<ScoreManager>.instance.StartCoroutine(ScoreManager.DoTimeTrialAIExtras());
    }

    public override void Init() {
        base.Init();
        InitializeTeams();
    }

    private void InitializeTeams() {
        for (int i = 0; i < matchTeams.Length; i++) {
            matchTeams[i].Initialize(4);
        }
    }

    void SetupLoadouts() {
        GadgetRecord[] gadgetLoadoutCache = InventoryManager.CurrentGadgetLoadout;
        GizmoRecord[] gizmoLoadoutCache = InventoryManager.CurrentGizmoLoadout;
        // An empty saved loadout falls back to the first two cached records of that kind.
        if (gadgetLoadoutCache.IsNullOrEmpty())
            gadgetLoadoutCache = InventoryManager.GadgetRecordCache.Take(2).ToArray();
        if (gizmoLoadoutCache.IsNullOrEmpty())
            gizmoLoadoutCache = InventoryManager.GizmoRecordCache.Take(2).ToArray();

        // Slots beyond the loadout length are hidden; e.g. 3 slots with 2 gadgets shows slots 0–1
        // and hides slot 2.
        for (int i = 0; i < gadgetLoadout.Length; i++) {
            if (gadgetLoadoutCache.Length > i) {
                gadgetLoadout[i].gameObject.SetActive(true);
                gadgetLoadout[i].sprite = gadgetLoadoutCache[i].GadgetSprite;
            }
            else {
                gadgetLoadout[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < gizmoLoadout.Length; i++) {
            if (gizmoLoadoutCache.Length > i) {
                gizmoLoadout[i].gameObject.SetActive(true);

                var thumbnailIndex = i;
                // Gizmo sprites arrive through a callback, which writes into the slot index passed
                // here.
                SetupGizmoThumbnail(gizmoLoadoutCache[i].id, thumbnailIndex);
            }
            else {
                gizmoLoadout[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// gizmoIndex is treated as a gizmo id and looked up in the inventory; an unknown id leaves the
    /// slot's previous sprite.
    /// </summary>
    public void SetupGizmoThumbnail(int gizmoIndex, int thumbnailIndex) {
        var gizmoRecord = InventoryManager.GetGizmoRecordById(gizmoIndex);
        if (gizmoRecord == null)
            return;

        gizmoRecord.SetThumbnail(sprite => {
            gizmoLoadout[thumbnailIndex].sprite = sprite;
        });
    }

    void Update() {
        // Fires once, because timeoutToLobby is set back to float.MaxValue before leaving.
        if (Time.time > timeoutToLobby) {
            timeoutToLobby = float.MaxValue;
            ExitToPreLobby();
            return;
        }

        if (GameStateManager.isStateDestruction) {
            // Re-applied every frame while the destruction state is active.
            PlayerCharacter.localInstance?.SetInvulnerable(6);
        }

        // Whole seconds left, truncated; negative values and anything above 10000 show as 0.
        int timeLeft = (int)(endTime - Time.time);
        if (timeLeft < 0 || timeLeft > 10000)
            timeLeft = 0;

        count += Time.deltaTime;
        // Refreshes every half second; SetMatchInfo presets count to 0.5 so the first Update after
        // it refreshes at once.
        if (count > .5f) {
            count = 0;

            if (canStartMatch) {
                if (!joinedInProgress) {
                    timerLabel.SetText("MATCH STARTS IN");
                    timerText.gameObject.SetActive(true);
                    // Shows seconds after a fixed "00:" prefix, e.g. 7 seconds left shows 00:07.
                    timerText.SetText("00:" + timeLeft.ToString("00"));
                }
                else {
                    timerLabel.text = "MATCH\nIN-PROGRESS";
                    timerText.gameObject.SetActive(false);
                }
            }
            else {
                // Adds one more dot on each refresh, cycling through none, one, two and three.
                string text = "WAITING FOR PLAYERS";
                if (dotCount == 1)
                    text += ".";
                else if (dotCount == 2)
                    text += "..";
                else if (dotCount == 3)
                    text += "...";

                dotCount++;
                if (dotCount > 3)
                    dotCount = 0;
                timerLabel.SetText(text);
                timerText.gameObject.SetActive(false);
            }
        }
    }

    public void SlideUpGadgets() {
        // Tweens both groups to their raised positions over 0.2 s and selects the ring at
        // defaultLoadoutGroup.
        LeanTween.moveY(descriptionGroup, targetDescriptionPos, .2f);
        LeanTween.moveY(loadoutGroup, targetLoadoutPos, .2f);

        loadoutSlideButton.SetActive(false);

        selectedRings.TogglObject(defaultLoadoutGroup);
    }

    void ResetGadgetsPosition() {
        loadoutSlideButton.SetActive(true);
        descriptionGroup.anchoredPosition = new Vector2(0, defaultDescriptionPos);
        loadoutGroup.anchoredPosition = new Vector2(0, defaultLoadoutPos);
    }

    public void Exit() {
        // In a match, every player gets a leave prompt. Outside one, the master client is offered
        // ending the match and returning to setup, and other players are offered leaving for the
        // Outpost.
        if (NetworkManager.isMatch) {
            string message = NetworkManager.isRace ? "Leave Race?" : NetworkManager.isPlayground ? "Leave Playground?" : "Leave Match?";

            SingleModalContent<DialogBox>.instance.Open(
              message,
              ExitToPreLobby,
              "Yes",
              null,
              "",
              false,
              SingleModalContent<DialogBox>.instance.ExecuteOnReject
            );
        }
        else {
            if (PhotonNetwork.IsMasterClient) {
                SingleModalContent<DialogBox>.instance.Open(
                  "End the match and return to match setup?",
                  ReturnToLobbyMenu,
                  "Yes",
                  null,
                  "",
                  false,
                  SingleModalContent<DialogBox>.instance.ExecuteOnReject
                );
            }
            else {
                SingleModalContent<DialogBox>.instance.Open(
                  "Leave the match and return to the Outpost?",
                  ExitToPreLobby,
                  "Yes",
                  null,
                  "",
                  false,
                  SingleModalContent<DialogBox>.instance.ExecuteOnReject
                );
            }
        }
    }

    private void ReturnToLobbyMenu() {
        PlayerCharacter.localInstance.CloseMatchStart();
    }

    public void SetReady() {
        PlayerCharacter.localInstance?.SetIsReadyToBeginMatch(true);
        // In the destruction state the window is popped; otherwise the ready overlay that OnEnable
        // hid is shown.
        if (GameStateManager.isStateDestruction)
            Pop();
        else
            CanvasHider.SetAlpha1(readyCanvasGroup);
    }

    public void CheckReady() {
        UpdateTeamReadyStatus();

        List<PlayerCharacter> players = PlayerCharacter.allPlayers;
        // Returns at the first player who is not ready, leaving endTime unchanged.
        for (int i = 0; i < players.Count; ++i) {
            if (!players[i].isReadyToBeginMatch)
                return;
        }

        // With everyone ready, 8 or more players start at once (endTime 0); fewer wait until
        // earliestEndTime, e.g. 110 in the SetTimer example.
        endTime = PlayerCharacter.allPlayers.Count >= 8 ? 0 : earliestEndTime;
    }

    public Coroutine SetMatchInfo(Action onTimerEnd) {
        count = .5f;

        // Only one info coroutine runs at a time; an earlier one is stopped before the new one
        // starts.
        if (matchInfoCoroutine != null)
            StopCoroutine(matchInfoCoroutine);

        matchInfoCoroutine = StartCoroutine(SetMatchInfoCoroutine(onTimerEnd));

        return matchInfoCoroutine;
    }

    IEnumerator SetMatchInfoCoroutine(Action onTimerEnd) {
        this.transform.gameObject.SetActive(true);

        LevelRecord levelRecord = SaveLoadManager.instance.GetActiveLevelRecord();

        SetTitle(levelRecord);
        SetAuthor(levelRecord);
        SetGameMode(ScoreManager.gameMode);

        PlayerCharacter currentPlayer = PlayerCharacter.localInstance;
        // These locals shadow the Update counter: every 1.5 s the master client sends the time
        // left, and the local player's ready flag is sent again.
        float count = 0;
        float checkPoint = 1.5f;

        while (Time.time < endTime) {
            // While the match cannot start, endTime is pushed to introScreenDuration seconds from
            // now, so the countdown cannot run out while waiting for players.
            if (!canStartMatch) {
                endTime = Time.time + GameStateManager.introScreenDuration;
                yield return null;
            }

            // A client that did not join mid-match leaves the countdown early once the destruction
            // state begins.
            if (!joinedInProgress && GameStateManager.isStateDestruction) {
                break;
            }
            count += Time.deltaTime;
            if (count > checkPoint) {
                if (currentPlayer) {
                    if (PhotonNetwork.IsMasterClient) {
                        currentPlayer.CmdUpdateTimeLeftForIntro(endTime - Time.time);
                    }
                    currentPlayer.SetIsReadyToBeginMatch(currentPlayer.isReadyToBeginMatch);
                }
                count = 0;
            }

            yield return null;
        }

        endTime = float.MaxValue;

        // Runs until the destruction state. The master client invokes onTimerEnd once and other
        // clients call SetReady once, and the flags stop repeats across frames. A client that
        // becomes master later still gets its single onTimerEnd call.
        bool didOnTimerEnd = false;
        bool didSetReady = false;
        while (true) {
            if (PhotonNetwork.IsMasterClient) {
                if (!didOnTimerEnd) {
                    didOnTimerEnd = true;
                    onTimerEnd?.Invoke();
                }
            }
            else if (!didSetReady) {
                didSetReady = true;
                SetReady();
            }

            if (GameStateManager.isStateDestruction)
                break;

            yield return null;
        }
    }

    /// <summary>
    /// Without a level record, the title falls back to the level name from SaveLoadManager, and
    /// SetAuthor falls back to the local player's name.
    /// </summary>
    private void SetTitle(LevelRecord lr) {
        if (lr != null)
            levelTitle.SetText(lr.title);
        else
            levelTitle.SetText(SaveLoadManager.instance.GetLevelNameWithoutInst());
    }

    private void SetAuthor(LevelRecord lr) {
        if (lr != null)
            levelAuthor.SetText(lr.GetOwnerName());
        else
            levelAuthor.SetText(PlayerCharacter.localInstance.GetName());
    }

    /// <summary>
    /// gameModes order is fixed: 0 deathmatch-type, 1 capture the flag, 2 daldatec ball, 3
    /// destruction, 4 rampage, 5 tag-type.
    /// </summary>
    private void SetGameMode(GameMode gameMode) {
        // Every icon is hidden first, so only the mode's icon remains, or none for an unknown
        // mode.
        for (int i = 0; i < gameModes.Length; i++) {
            gameModes[i].gameObject.SetActive(false);
        }

        switch (gameMode) {
            case GameMode.death_match:
            case GameMode.ai_death_match:
            case GameMode.time_trial:
            case GameMode.ai_time_trial:
            case GameMode.deathmatch_tutorial:
                gameModes[0].gameObject.SetActive(true);
                break;
            case GameMode.capture_the_flag:
            case GameMode.ai_capture_the_flag:
            case GameMode.capture_the_flag_tutorial:
                gameModes[1].gameObject.SetActive(true);
                break;
            case GameMode.daldatec_ball:
                gameModes[2].gameObject.SetActive(true);
                break;
            case GameMode.destruction:
                gameModes[3].gameObject.SetActive(true);
                break;
            case GameMode.rampage:
                gameModes[4].gameObject.SetActive(true);
                break;
            case GameMode.tag:
            case GameMode.keepAway:
            case GameMode.infection:
                gameModes[5].gameObject.SetActive(true);
                break;
            default:
                Debug.LogError("Couldn't find valid game mode associated with: " + gameMode);
                break;
        }
    }

    private void SetButtonLabel(string title) {
    }

    private void OnTeamChanged() {
        // Copies the team lists and moves the local player's team to index 0, so panel 0 shows the
        // local team; the break right after the list is changed ends the enumeration.
        List<List<PlayerOrAi>> teams = new List<List<PlayerOrAi>>(Team.GetTeamLists());

        foreach (List<PlayerOrAi> team in teams) {
            if (team.Contains(PlayerCharacter.localInstance)) {
                teams.Remove(team);
                teams.Insert(0, team);
                break;
            }
        }

        int count = PlayerCharacter.allPlayers.Count;
        int teamCount = Team.Count;
        // A rise in player count since the last call extends the countdown; a drop does not.
        if (count > cachedPlayerCount)
            RestartTimer();

        cachedPlayerCount = count;
        for (int i = 0; i < matchTeams.Length; i++) {
            // Panel 0 gets the local team id and every other panel gets the other of teams 0 and
            // 1, e.g. local team 1 gives panel 0 team 1 and panel 1 team 0; panels past Team.Count
            // are hidden.
            byte otherTeam = i == 0 ?
              PlayerCharacter.localInstance.team :
              (PlayerCharacter.localInstance.team == 0 ? (byte)1 : (byte)0);

            if (i < teamCount)
                matchTeams[i].UpdateTeam(teams[i], otherTeam);
            else
                matchTeams[i].HideTeam();
        }
    }

    private void HideTeams() {
        for (int i = 0; i < matchTeams.Length; i++) {
            matchTeams[i].HideTeam();
        }
    }

    private void UpdateTeamReadyStatus() {
        for (int i = 0; i < matchTeams.Length; i++) {
            matchTeams[i].UpdateTeamReadyStatus();
        }
    }

    private void RestartTimer() {
        // Makes sure at least 5 s remain without ever shortening the countdown: endTime 103 at
        // time 100 becomes 105, while 120 stays 120.
        endTime = Mathf.Max(endTime, Time.time + 5);
    }

    private void ShowActiveGadgets() {
        var bazooka = ConstructionGameStateManager.GetFirstVoxelData(VoxelType.bazooka) != null;
        var acidJet = ConstructionGameStateManager.GetFirstVoxelData(VoxelType.potatoGun) != null;
        var shockgun = ConstructionGameStateManager.GetFirstVoxelData(VoxelType.stunGun) != null;
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Each opening refreshes the loadout, hides the ready overlay, marks the local player not
        // ready and hides the panels before the first team redraw.
        SetupLoadouts();
        CanvasHider.SetAlpha0(readyCanvasGroup);
        PlayerCharacter.localInstance?.SetIsReadyToBeginMatch(false);
        HideTeams();
        // Subscribed here and removed in OnDisable, so handlers do not pile up across openings.
        Team.teamChanged += OnTeamChanged;
        OnTeamChanged();
    }

    protected override void OnDisable() {
        base.OnDisable();

        Team.teamChanged -= OnTeamChanged;
    }

    public override void OnEscapeBack() {
        Exit();
    }
}
#endregion
