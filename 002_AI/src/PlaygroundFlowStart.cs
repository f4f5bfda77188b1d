/*
 * Runs the intro window shown before a playground or match begins. OnEnable rebuilds the team
 * slots, clears the local ready flag and follows Team.teamChanged to keep the slots filled.
 * SetTimer and SetMatchInfo set endTime, which the countdown coroutine, Update's label refresh,
 * CheckReady and RestartTimer all read or move. When the countdown ends, the master client picks
 * who is it and fires the caller's callback two seconds later, while other clients send their
 * ready state. The coroutine stops once the game state becomes destruction. A how-to-play panel
 * slides in and out, and Update sends the player to the pre-lobby if the window is still up 300
 * seconds after SetTimer.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using TMPro;
using EvviNex;
using UnityEngine.UI;
using Photon.Pun;

public class PlaygroundFlowStart : SingleWindow<PlaygroundFlowStart>
{
    [SerializeField] MatchFlowTeamController matchTeam = null;
    [SerializeField] TextMeshProUGUI levelTitle = null;
    [SerializeField] TextMeshProUGUI levelAuthor = null;
    [SerializeField] TextMeshProUGUI timerLabel = null;
    [SerializeField] TextMeshProUGUI timerText = null;

    [SerializeField] Image[] gameModes = null;

    [SerializeField] Button exitButton = null;
    [SerializeField] Button readyButton = null;
    [SerializeField] TextMeshProUGUI readyButtonText = null;
    [SerializeField] CanvasGroup readyCanvasGroup = null;

    [SerializeField] RectTransform bottomGroup = null;
    [SerializeField] RectTransform matchStats = null;

    [SerializeField] GameObject tagInfo = null;
    [SerializeField] GameObject keepAwayInfo = null;
    [SerializeField] GameObject infectionInfo = null;
    [SerializeField] GameObject raceInfo = null;

    [SerializeField] RectTransform buttonChevron = null;
    [SerializeField] TextMeshProUGUI helpButtonText = null;

    [SerializeField] TextMeshProUGUI gameModeLabel = null;
    [SerializeField] TextMeshProUGUI gameTimeLabel = null;

    [SerializeField] RectTransform descriptionGroup = null;
    [SerializeField] RectTransform loadoutGroup = null;

    Coroutine matchInfoCoroutine = null;

    int defaultLoadoutGroup;

    /// <summary>
    /// This is the Time.time at which the countdown ends. After it ends the value is parked at
    /// float.MaxValue, and the timer display then clamps to zero.
    /// </summary>
    [NonSerialized]
    public float endTime;

    /// <summary>
    /// Records whether the info panel was last told to slide in; ToggleInfoPage reads it.
    /// </summary>
    bool infoIsIn;

    /// <summary>
    /// Screen height in canvas units, set in Init. SlideOut moves the panel down by this amount to
    /// take it fully off screen.
    /// </summary>
    float canvasHeight;
    const float defaultDescriptionPos = 0;
    const float defaultLoadoutPos = 344;
    const float targetDescriptionPos = 114;
    const float targetLoadoutPos = 684;

    int cachedPlayerCount = 9999;
    /// <summary>
    /// Starts at float.MaxValue so the return to the pre-lobby cannot fire before SetTimer arms it.
    /// </summary>
    float timeoutToLobby = float.MaxValue;
    const float timeBeforeBootToLobby = 300.0F;

    bool canStartMatch
    {
        get
        {
            // One player in the list is enough. With none, the countdown keeps being pushed back.
            return PlayerCharacter.allPlayers.Count >= 1;
        }
    }

    bool joinedInProgress
    {
        get
        {
            // Being in the destruction state while this window is up means the match is already
            // running, so the label reads in-progress instead of counting down.
            return GameStateManager.isStateDestruction;
        }
    }

    public void SetTimer(float _endTime)
    {
        // The exit button shows only once the NUX target is completed or
        // LoginManager.player.matches exceeds 1.
        exitButton.gameObject.SetActive(PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation2) || LoginManager.player.matches > 1);
        endTime = _endTime;
        // Every SetTimer call restarts the 300-second window before Update sends the player back.
        timeoutToLobby = Time.time + timeBeforeBootToLobby;
    }

	public override void Push(bool isModal = false)
	{
        base.Push(isModal);
        gameTimeLabel.gameObject.SetActive(!NetworkManager.isRace);
    }

    public override void Init()
    {
		base.Init();
        
		// Converts screen pixels to canvas units by the reference width. A 1920-wide reference on
		// a 960x540 screen gives a scale of 2 and a canvasHeight of 1080.
		float scale = GetComponentInParent<CanvasScaler>().referenceResolution.x / Screen.width;
        canvasHeight = Screen.height * scale;

        tagInfo.SetActive(false);
        keepAwayInfo.SetActive(false);
        infectionInfo.SetActive(false);
        raceInfo.SetActive(false);

		// -128 is the panel's slid-in top offset, the same stop SlideIn uses.
		bottomGroup.offsetMax = new Vector2(bottomGroup.offsetMax.x, -128);

		Vector2 sizeDelta = matchStats.sizeDelta;
        sizeDelta.y = canvasHeight;
        matchStats.sizeDelta = sizeDelta;
    }

    void InitializeTeams()
    {
        if(NetworkManager.isRace)
        {
            // Races use 6 slots; every other mode uses 14.
            matchTeam.Initialize(6);
		}
		else
        {
            matchTeam.Initialize(14);
        }
    }

    void Update()
    {
        if (Time.time > timeoutToLobby)
        {
            // Resetting before exiting makes the timeout fire only once.
            timeoutToLobby = float.MaxValue;
            ExitToPreLobby();
            return;
        }

        if (GameStateManager.isStateDestruction)
        {
            PlayerCharacter localInstance = PlayerCharacter.localInstance;
            // Invulnerability is extended every frame while a running match sits behind this
            // window.
            localInstance?.SetInvulnerable(6.0F);
        }

        // Whole seconds left, truncated, so 7.8 s shows as "00:07". Results below 0 or above
        // 10000, such as those after endTime is parked at float.MaxValue, are shown as 0.
        int time = (int)(endTime - Time.time);

        if (time < 0 || time > 10000)
        {
            time = 0;
        }

        // Labels refresh only every half second.
        count += Time.deltaTime;
        if (count > 0.5f)
        {
            count = 0;

            if (canStartMatch)
            {
                if (!joinedInProgress)
                {
                    timerLabel.SetText("MATCH STARTS IN");
                    timerText.gameObject.SetActive(true);
                    timerText.SetText("00:" + time.ToString("00"));
                }
                else
                {
                    timerLabel.text = "MATCH\nIN-PROGRESS";
                    timerText.gameObject.SetActive(false);
                }
            }
            else
            {
                string dotString = "WAITING FOR PLAYERS";
                // dotCount cycles 0, 1, 2, 3 and adds that many dots. The text grows from no dots
                // to three and starts over every two seconds.
                if (dotCount == 1)
                {
                    dotString += ".";
                }
                else if (dotCount == 2)
                {
                    dotString += "..";
                }
                else if (dotCount == 3)
                {
                    dotString += "...";
                }

                dotCount += 1;
                if (dotCount > 3)
                {
                    dotCount = 0;
                }

                timerLabel.SetText(dotString);

                timerText.gameObject.SetActive(false);
            }
        }
    }

    int dotCount = 0;
    float count = 0;

    public void Exit()
    {
        // Races and playgrounds always leave for the pre-lobby. In other modes the master client
        // is offered a return to match setup through ReturnToLobbyMenu, while other clients leave
        // for the Outpost.
        if (NetworkManager.isRace)
        {
            SingleModalContent<DialogBox>.instance.Open("Leave the Race?", ExitToPreLobby, "Yes");
        }
        else if (NetworkManager.isPlayground)
        {
            if (ScoreManager.isRace)
            {
                SingleModalContent<DialogBox>.instance.Open("Leave the Race?", ExitToPreLobby, "Yes");
            }
            else
            {
                SingleModalContent<DialogBox>.instance.Open("Leave the Playground?", ExitToPreLobby, "Yes");
            }
        }
        else
        {
            if(PhotonNetwork.IsMasterClient)
            {
                SingleModalContent<DialogBox>.instance.Open("End the match and return to match setup?", ReturnToLobbyMenu, "Yes");
            }
            else
            {
                SingleModalContent<DialogBox>.instance.Open("Leave the match and return to the Outpost?", ExitToPreLobby, "Yes");
            }
        }
	}

	public void ShowInfoPage()
    {
        // All four panels are turned off first, so only the current mode's panel stays visible.
        // Modes without their own case fall back to the tag panel, which has no seen flag.
        tagInfo.SetActive(false);
        keepAwayInfo.SetActive(false);
        infectionInfo.SetActive(false);
        raceInfo.SetActive(false);

        switch (ScoreManager.gameMode)
        {
            case GameMode.keepAway:
                keepAwayInfo.SetActive(true);
                SettingsManager.keepAwayInstructionsSeen = true;
                break;

            case GameMode.infection:
                infectionInfo.SetActive(true);
                SettingsManager.infectionInstructionsSeen = true;
                break;

            case GameMode.race:
                raceInfo.SetActive(true);
                SettingsManager.raceInstructionsSeen = true;
                break;

            default:
                tagInfo.SetActive(true);
                break;
        }

        // The flag is set immediately rather than when the slide ends, so ToggleInfoPage sees the
        // new state at once.
        infoIsIn = true;
        StartCoroutine(SlideIn());
    }

    public void HideInfoPage()
    {
        infoIsIn = false;
        StartCoroutine(SlideOut());
    }

    public void ToggleInfoPage()
    {
        if (infoIsIn)
        {
            HideInfoPage();
        }
        else
        {
            ShowInfoPage();
        }
    }

    IEnumerator SlideIn()
    {
        Vector2 v = bottomGroup.offsetMax;
        float speed = 2400;
        float height = v.y;
        // Moves the panel up at 2400 canvas units per second until its top offset reaches -128,
        // then snaps exactly to -128. Starting from -1080 at 60 fps, that is 40 units a frame,
        // about 24 frames.
        while (height < -128)
        {
            height += speed * Time.deltaTime;
            v.y = height;
            bottomGroup.offsetMax = v;

            yield return null;
        }

        Vector3 scale = buttonChevron.localScale;
        // A negative y scale flips the chevron while the panel is in; SlideOut makes it positive
        // again.
        scale.y = -Mathf.Abs(scale.y);
        buttonChevron.localScale = scale;
        bottomGroup.offsetMax = new Vector2(bottomGroup.offsetMax.x, -128);

        yield break;
    }

    IEnumerator SlideOut()
    {
        Vector2 v = bottomGroup.offsetMax;
        float speed = 2400;
        float height = v.y;
        // Slides down until the top offset is a full canvas height below its anchor, then snaps to
        // exactly that value.
        while (height > -canvasHeight)
        {
            height -= speed * Time.deltaTime;
            v.y = height;
            bottomGroup.offsetMax = v;

            yield return null;
        }

        Vector3 scale = buttonChevron.localScale;
        scale.y = Mathf.Abs(scale.y);
        buttonChevron.localScale = scale;

        bottomGroup.offsetMax = new Vector2(bottomGroup.offsetMax.x, -canvasHeight);

        yield break;
    }
    void ReturnToLobbyMenu()
    {
        PlayerCharacter.localInstance.CloseMatchStart();
    }

    public void SetReady()
    {
        PlayerCharacter localInstance = PlayerCharacter.localInstance;
        localInstance?.SetIsReadyToBeginMatch(true);

        // If the match is already running, readying up just closes this window; otherwise the
        // ready overlay becomes visible.
        if (GameStateManager.isStateDestruction)
        {
            Pop();
            return;
        }

        CanvasHider.SetAlpha1(readyCanvasGroup);
    }

    public void CheckReady()
    {
        // Slot markers are refreshed first, even when the countdown cannot be cut short yet.
        UpdateTeamReadyStatus();

        if (canStartMatch == false)
            return;

        List<PlayerCharacter> list = PlayerCharacter.allPlayers;

        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].isReadyToBeginMatch == false)
            {
                return;
            }
        }

        // Everyone is ready, so the countdown is cut short: the coroutine's loop finds Time.time
        // has reached endTime on its next check.
        endTime = Time.time;
    }

    public void CheckIt()
    {
        UpdateTeamItStatus();
    }

    public Coroutine SetMatchInfo(System.Action onTimerEnd)
    {
        // Priming count to 0.5 makes Update refresh the labels on the very next frame.
        count = 0.5F;

        if (matchInfoCoroutine != null)
        {
            // Stopping the previous run keeps only one countdown alive. The returned coroutine
            // lets the caller wait for it to finish.
            StopCoroutine(matchInfoCoroutine);
        }

        matchInfoCoroutine = StartCoroutine(SetMatchInfoCoroutine(onTimerEnd));

        return matchInfoCoroutine;
    }

    IEnumerator SetMatchInfoCoroutine(System.Action onTimerEnd)
    {
        transform.gameObject.SetActive(true);

        exitButton.gameObject.SetActive(PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation2) || LoginManager.player.matches > 1);
        readyButton.gameObject.SetActive(true);

        LevelRecord gameData = SingleMonoBehaviour<SaveLoadManager>.instance.GetActiveLevelRecord();
        SetTitle(gameData);
        SetAuthor(gameData);
        SetGameMode(ScoreManager.gameMode);

        gameTimeLabel?.SetText("");

        float matchTime = ScoreManager.GetCurrentMatchDuration();
        int min = (int)matchTime.SecondsToMinutes();
        // The cast binds before %, so 125.7 s gives 125 % 60 = 5 seconds.
        int sec = (int)matchTime % 60;
        gameTimeLabel?.SetText("Total Match Time: " + min.ToString2Digits() + ":" + sec.ToString2Digits());

        // Rampage leaves both labels unchanged, and any mode not named here is labelled Race.
        if (ScoreManager.isKeepAway)
        {
            helpButtonText.SetText("How to play Keep Away");
            gameModeLabel.SetText("Playground Mode: Keep Away");
        }
        else if (ScoreManager.isInfection)
        {
            helpButtonText.SetText("How to play Infection");
            gameModeLabel.SetText("Playground Mode: Infection");
        }
        else if (ScoreManager.isTag)
        {
            helpButtonText.SetText("How to play Tag");
            gameModeLabel.SetText("Playground Mode: Tag");
        }
        else if (ScoreManager.isRampage)
        {

        }
        else
        {
            helpButtonText.SetText("How to play Race");
            gameModeLabel.SetText("Playground Mode: Race");
        }

        PlayerCharacter currentPlayer = PlayerCharacter.localInstance;

		// This loop counts down the timer until the match start
        float limitTime = 0.0F;
        float checkPoint = 1.5f;
		while (Time.time < endTime)
        {
            if(!canStartMatch)
            {
				// With no players, the end keeps moving introScreenDuration into the future, so
				// the countdown cannot run out. After the yield, the rest of the loop body still
				// runs in the same pass.
				endTime = Time.time + GameStateManager.introScreenDuration;
                yield return null;
            }

            limitTime += Time.deltaTime;
            // Every 1.5 seconds the master client broadcasts the time left.
            if (limitTime > checkPoint)
            {
                if(PhotonNetwork.IsMasterClient)
                    currentPlayer.CmdUpdateTimeLeftForIntro(endTime - Time.time);

                // RPC to keep alive
                currentPlayer.SetIsReadyToBeginMatch(currentPlayer.isReadyToBeginMatch);
                limitTime = 0;
            }
            yield return null;
        }

		// From here, the intro screen move to in-game state
        endTime = float.MaxValue;
        
        // These flags make each branch act only once, while the loop keeps polling every frame
        // until the match starts.
        bool didOnTimerEnd = false;
        bool didSetReady = false;

        while(true)
        {
			// The master client picks who is it, then ends the timer once
            if(PhotonNetwork.IsMasterClient)
            {
                if (!didOnTimerEnd)
                {
                    didOnTimerEnd = true;
                    SelectRandomIt();
                    // Clients get two seconds after the it choice before the caller's callback
                    // runs.
                    yield return new WaitForSeconds(2f);
                    onTimerEnd?.Invoke();
                }
            }
            else
            {
                if(!didSetReady)
                {
                    didSetReady = true;
                    // This Ready is sending the player's ready state to Master Client
                    SetReady();
                }
            }

			// Once the match is in progress, exit this loop.
			if (GameStateManager.isStateDestruction)
            {
                break;
            }

            yield return null;
        }
        
        yield break;
    }

    void SelectRandomIt()
    {
        // Once the timer has run out, neither leaving nor readying is offered.
        exitButton.gameObject.SetActive(false);
        readyButton.gameObject.SetActive(false);

        // Only tag has an it to pick; other modes just hide the buttons.
        if (ScoreManager.isTag)
			matchTeam.SetRandomIt();
    }

    void SetTitle(LevelRecord lr)
    {
        if (lr != null)
        {
            levelTitle.SetText(lr.title);
            return;
        }

        // Without a level record, the title comes from the loaded level name and the author from
        // the local player.
        levelTitle.SetText(SingleMonoBehaviour<SaveLoadManager>.instance.GetLevelNameWithoutInst());
    }

    void SetAuthor(LevelRecord lr)
    {
        if (lr != null)
        {
            levelAuthor.SetText(lr.GetOwnerName());
            return;
        }

        levelAuthor.SetText(PlayerCharacter.localInstance.GetName());
    }

    void SetGameMode(GameMode gameMode)
    {
        // Every icon is hidden first and each case shows one, so gameModes needs at least seven
        // entries. An unknown mode logs an error and shows no icon.
        for(int i = 0; i < gameModes.Length; ++i)
		{
            gameModes[i].gameObject.SetActive(false);
        }

        switch (gameMode)
        {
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
            case GameMode.race:
                gameModes[6].gameObject.SetActive(true);
                break;
            default:
                Debug.LogError($"Couldn't find valid game mode associated with: {gameMode.ToString()}");
                break;
        }
    }

    void SetButtonLabel(string title)
    {
    }

    void OnTeamChanged()
    {
        List<PlayerCharacter> list = PlayerCharacter.allPlayers;
        // Every team change refills all slots from the full player list. UpdateFullTeam casts each
        // slot to PlaygroundTeamElement, so the slot prefab must be one.
        matchTeam.UpdateFullTeam(list);
    }

    void HideTeams()
    {
        matchTeam.HideTeam();
    }

    void UpdateTeamReadyStatus()
    {
        matchTeam.UpdateTeamReadyStatus();
    }

    void UpdateTeamItStatus()
    {
        matchTeam.UpdateTeamItStatus();
    }

    void RestartTimer()
    {
        // Guarantees at least five seconds remain without shortening a longer countdown. With 2 s
        // left it becomes 5; with 8 s left it stays 8.
        endTime = Mathf.Max(endTime, Time.time + 5);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Slots are rebuilt on every enable, destroying those from an earlier showing.
        InitializeTeams();
        
        CanvasHider.SetAlpha0(readyCanvasGroup);
        // Each showing starts with the local player not ready and the ready overlay hidden.
        PlayerCharacter.localInstance.SetIsReadyToBeginMatch(false);
        HideTeams();

        // The handler is added here and removed in OnDisable, so re-enabling never adds a second
        // handler. The direct call fills the slots without waiting for the first change.
        Team.teamChanged += OnTeamChanged;
        OnTeamChanged();

        TryShowInfoPage();
    }

    void TryShowInfoPage()
    {
        // Keep Away and Infection open their how-to panel automatically until it has been seen
        // once. Otherwise the panel starts slid out.
        if (ScoreManager.isKeepAway && !SettingsManager.keepAwayInstructionsSeen)
        {
            ShowInfoPage();
            return;
        }

        if (ScoreManager.isInfection && !SettingsManager.infectionInstructionsSeen)
        {
            ShowInfoPage();
            return;
        }

        HideInfoPage();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Team.teamChanged -= OnTeamChanged;
    }
}
