/*
 * Fills the in-match lobby window and keeps it current. Enabling it hides every team slot,
 * subscribes to Team.teamChanged and then redraws teams, labels and the game-mode image at once.
 * Disabling it removes the subscription. The master client's start button opens match start, while
 * other clients just close the window.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MobileLobbyMenuController : SingleWindow<MobileLobbyMenuController>
{
    [SerializeField]
    private TextMeshProUGUI levelTitle, levelAuthor, instanceLabel, versionLabel, startText;
    [SerializeField]
    private GameObject pveButton;
    [SerializeField]
    private Image[] gameModes;
    [SerializeField]
    MatchFlowTeamController[] matchTeams;

    /// <summary>
    /// True only when ScoreManager.instance exists and the current mode is deathmatch, time trial
    /// (either with or without AI) or capture the flag with or without AI.
    /// </summary>
    bool canPVE
    {
        get
        {
            return ScoreManager.instance != null
            && (ScoreManager.isDeathMatch
            || ScoreManager.isAiDeathMatch
            || ScoreManager.isAiTimeTrial
            || ScoreManager.isTimeTrial
            || ScoreManager.isCaptureTheFlagOrAi);
        }
    }

    public override void Init()
    {
        base.Init();

        InitializeTeams();
    }

    void InitializeTeams()
    {
        for (int i = 0; i < matchTeams.Length; i++)
        {
            matchTeams[i].Initialize(4);
        }
    }

    public void UpdateTextFields()
    {
        // The labels use the room's instance number and the build version. The title falls back to
        // the active save's name, and the author to the local player's name, or empty if there is
        // no local player.
        string instanceTag = "Instance " + PhotonProps.GetInstance(PhotonNetwork.CurrentRoom);
        string versionTag = "Version " + CurrentVersion.version;
        string message = SaveLoadManager.active.nameWithoutInst;
        string authorName = PlayerCharacter.localInstance == null ? "" : PlayerCharacter.localInstance.GetName();
        var levelRecord = SaveLoadManager.instance.GetActiveLevelRecord();

        // When there is an active level record, its title and its owner's user name replace both
        // fallbacks.
        if (levelRecord != null)
        {
            message = levelRecord.title;
            authorName = SaveLoadManager.instance.GetUserName(levelRecord.owner);
        }

        levelTitle.SetText(message);
        levelAuthor.SetText(authorName);
        instanceLabel.SetText(instanceTag);
        versionLabel.SetText(versionTag);


        // Only the master client in a mode that allows PVE sees the extra PVE button. The main
        // button then reads "START PVP" to tell the two apart.
        if (canPVE && PhotonNetwork.IsMasterClient)
        {
            startText.SetText("START PVP");
            pveButton.SetActive(true);
        }
        else
        {
            startText.SetText("START");
            pveButton.SetActive(false);
        }

        // The layout is marked for rebuild now and again at the end of the frame, so the new text
        // sizes are picked up after they settle.
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        StartCoroutine(UpdateLayout());
    }

    public void StartOrWait()
    {
        // Only the master client can open match start. Every other client just closes this window.
        if (PhotonNetwork.IsMasterClient)
        {
            PlayerCharacter.localInstance.OpenMatchStart();
        }
        else
        {
            Pop();
        }
    }

    void SetGameMode(GameMode gameMode)
    {
        // Every mode image is hidden first. A mode with no case below leaves them all hidden. The
        // cases use indexes 0 to 3, so gameModes needs at least four entries.
        for (int i = 0; i < gameModes.Length; i++)
        {
            gameModes[i].gameObject.SetActive(false);
        }

        switch (gameMode)
        {
            default:
                break;
            case GameMode.death_match:
            case GameMode.ai_death_match:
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
        }
    }

    IEnumerator UpdateLayout()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    void HideTeams()
    {
        for (int i = 0; i < matchTeams.Length; i++)
        {
            matchTeams[i].HideTeam();
        }
    }

    void OnTeamChanged()
    {
        var lists = Team.GetTeamLists();
        var count = Team.Count;

        // There may be more team slots than teams. Slots past Team.Count are hidden. The slot
        // index, cast to byte, is passed on as the team's id.
        for (int i = 0; i < matchTeams.Length; i++)
        {
            if (i < count)
            {
                matchTeams[i].UpdateTeam(lists[i], (byte)i);
            }
            else
            {
                matchTeams[i].HideTeam();
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        HideTeams();
        // The handler is called once right after subscribing, so the slots are filled without
        // waiting for the first change.
        Team.teamChanged += OnTeamChanged;
        OnTeamChanged();
        UpdateTextFields();
        SetGameMode(ScoreManager.gameMode);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Without this line, each later OnEnable would add another handler, and the same update
        // would run several times.
        Team.teamChanged -= OnTeamChanged;
    }

    public override void OnEscapeBack()
    {
        ExitFromInGame();
    }
}
