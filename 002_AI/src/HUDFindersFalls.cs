/*
 * Runs the Finders Falls bee HUD: each collected bee raises a local score that is echoed to the
 * server, and talking to the keeper picks one of three dialogue sequences by that score.
 * SyncWithServer loads the stored score and the first reward goal; that goal becomes targetScore
 * and is written into the dialogues. RefreshForContext fetches the reward list that GetTurnInScore
 * later walks when the player trades bees in through ClaimOnServer. The static speakingWithKeeper
 * flag is set while a dialogue runs, and HUDPassiveRewardables reads it to stay hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using EvviNex;
using System.Collections.Generic;

internal sealed class HUDFindersFalls : HUDBehaviour<HUDFindersFalls>
{
    [System.Serializable]
    class Components
    {
        [SerializeField]
        internal GameObject container;
        [SerializeField]
        internal GameObject scoreContainer;
        [SerializeField]
        internal RectTransform scoreWidgetContainer;
        [SerializeField]
        internal GameObject dialogueContainer;
        [SerializeField]
        internal TextMeshProUGUI beeCountLabel;
        [SerializeField]
        internal CharacterDialogueSequence newPlayerDialogue;
        [SerializeField]
        internal CharacterDialogueSequence insufficientScoreDialogue;
        [SerializeField]
        internal CharacterDialogueSequence sufficientScoreDialogue;
        [SerializeField]
        internal GameObject exitDialogueContainer;
        /// <summary>
        /// The sequence now shown. UE_Clap compares against it, and UE_ExitDialogue needs it to be
        /// set.
        /// </summary>
        internal CharacterDialogueSequence activeCharacterDialogueSequence;
        internal GameObject selector;
    }

    [System.Serializable]
    class Data
    {
        [SerializeField]
        internal string replacedCountString;
        [SerializeField]
        internal int score;
        /// <summary>
        /// Cleared the first time the intro dialogue plays, so the new-player sequence runs at most
        /// once per instance.
        /// </summary>
        internal bool isNewUser = true;
        /// <summary>
        /// Counters that wrap at 5 and 10 so CollectBee can send milestone analytics events.
        /// </summary>
        internal int analytics5BeeCount;
        internal int analytics10BeeCount;
        [SerializeField]
        internal float scoreWidgetUpPosition;
        [SerializeField]
        internal float scoreWidgetDownPosition;
        internal GetOutpostRewardResponse prospectRewards;
        /// <summary>
        /// Stays 10 until RewardableMetricsResponseHandler replaces it with the first reward goal.
        /// </summary>
        internal int targetScore = 10;
    }

    [System.Serializable]
    class Events
    {
        [SerializeField]
        internal UnityEvent onCountChange;
    }

    internal static bool speakingWithKeeper;

    [SerializeField]
    Components _components;
    [SerializeField]
    Data _data;
    [SerializeField]
    Events _events;

    internal bool hasEnoughScore { get { return _data.score >= _data.targetScore; } }
    internal int Score { get { return _data.score; } }
    protected override GameObject container { get { return _components.container; } }
    protected override void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        Initialize();
    }

    /// <summary>
    /// Called from OnEnable, so finishing any of the three sequences runs
    /// OnDialogueSequenceComplete.
    /// </summary>
    private void Initialize()
    {
        _components.newPlayerDialogue.onSequenceComplete += OnDialogueSequenceComplete;
        _components.insufficientScoreDialogue.onSequenceComplete += OnDialogueSequenceComplete;
        _components.sufficientScoreDialogue.onSequenceComplete += OnDialogueSequenceComplete;
    }

    internal override void RefreshForContext()
    {
        bool active = GameStateManager.IsDiscoveryOutpost;

        _components.container.SetActive(active);
        _components.scoreContainer.SetActive(active);

        if (active)
        {
            GetGoalsFromServer();
        }
    }

    internal override void Refresh()
    {
        Vector2 anchoredPosition = _components.scoreWidgetContainer.anchoredPosition;
        // The widget sits at the down position while matchmaking and at the up position otherwise.
        anchoredPosition.y = NetworkManager.isMatchmaking ? _data.scoreWidgetDownPosition : _data.scoreWidgetUpPosition;
        _components.scoreWidgetContainer.anchoredPosition = anchoredPosition;
    }

    internal void SetCountVisible(bool value)
    {
        if (!GameStateManager.IsDiscoveryOutpost)
        {
            return;
        }

        _components.scoreContainer.SetActive(value);
    }

    internal void SyncWithServer()
    {
        GetStoredScoresFromServer();
        GetTargetScore();
    }

    internal void ShowDialogue(GameObject selector)
    {
        _components.selector = selector;

        TriggerSelectorAnimation(_components.selector, "emoteInteract");

        _components.dialogueContainer.SetActive(true);
        _components.scoreContainer.SetActive(false);

        speakingWithKeeper = true;

        // All three sequences are hidden before one is chosen, so only the selected one is shown.
        _components.insufficientScoreDialogue.gameObject.SetActive(false);
        _components.sufficientScoreDialogue.gameObject.SetActive(false);
        _components.newPlayerDialogue.gameObject.SetActive(false);

        // Branch order matters: a new user with zero bees always gets the intro first. After that,
        // a score at or above targetScore selects the sufficient dialogue, for example 10 of 10.
        if (_data.isNewUser && _data.score == 0)
        {
            _data.isNewUser = false;
            // The exit option is hidden for the intro and shown for both score dialogues.
            _components.exitDialogueContainer.SetActive(false);
            _components.activeCharacterDialogueSequence = _components.newPlayerDialogue;
        }
        else if (_data.score >= _data.targetScore)
        {
            _components.exitDialogueContainer.SetActive(true);
            _components.activeCharacterDialogueSequence = _components.sufficientScoreDialogue;
        }
        else
        {
            _components.exitDialogueContainer.SetActive(true);
            _components.activeCharacterDialogueSequence = _components.insufficientScoreDialogue;
        }

        _components.activeCharacterDialogueSequence.Show();
        UIManager.Refresh();
    }

    void TriggerSelectorAnimation(GameObject gameObject, string triggerId)
    {
        Animator animator = gameObject.GetComponentInChildren<Animator>();

        if (animator != null)
        {
            animator.SetTrigger(triggerId);
        }
    }

    /// <summary>
    /// Undoes the HUD changes made by ShowDialogue, makes the keeper wave and sets its outline to
    /// cyan.
    /// </summary>
    void OnDialogueSequenceComplete()
    {
        TriggerSelectorAnimation(_components.selector, "emoteWave");

        speakingWithKeeper = false;

        _components.exitDialogueContainer.SetActive(false);
        _components.scoreContainer.SetActive(true);
        _components.dialogueContainer.SetActive(false);
        _components.activeCharacterDialogueSequence = null;
        UIManager.Refresh();

        UGen.SetOutline(_components.selector, 1f, Color.cyan, false);
    }

    internal void CollectBee()
    {
        _data.score++;

        // The server metric goes up by one per bee, while StoreScoreOnServer below writes the
        // whole current score.
        ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.FindersFallsBeeCaptures, 1);

        //	Update relevant NPC indicators
        NPCManager.instance.RefreshIndicators();

        //	Update displayed score
        _components.beeCountLabel.text = _data.score.ToString();

        StoreScoreOnServer();

        _events.onCountChange.Invoke();

        UGen.GALogEvent("BeeCaptured");

        // Each counter resets after it fires, so the tenth bee logs BeesCaptured10 and
        // BeesCaptured5 together, and the fifth logs only BeesCaptured5.
        _data.analytics10BeeCount++;
        if (_data.analytics10BeeCount >= 10)
        {
            UGen.GALogEvent("BeesCaptured10");
            _data.analytics10BeeCount = 0;
        }

        _data.analytics5BeeCount++;
        if (_data.analytics5BeeCount >= 5)
        {
            UGen.GALogEvent("BeesCaptured5");
            _data.analytics5BeeCount = 0;
        }
    }

    /// <summary>
    /// The result is stored in prospectRewards for GetTurnInScore to use.
    /// </summary>
    void GetGoalsFromServer()
    {
        u.Server.Send<GetOutpostRewardResponse>(string.Format("player/{0}/outpost/{1}/games/rewards", LoginManager.ugid, "lobby2"), OnGetOutpostRewardsResponse);
    }

    void OnGetOutpostRewardsResponse(GetOutpostRewardResponse getOutpostRewardResponse)
    {
        _data.prospectRewards = getOutpostRewardResponse;
    }

    (int, int) GetTurnInScore(string metric, int score)
    {
        // Subtracts the reward goals for the metric in server order, going back to the first goal
        // after the last, until the next goal is larger than what is left. It returns (bees turned
        // in, remainder). Example with goals [3, 5] and score 12: 12 becomes 9, then 4, then
        // cycles back to 3 and becomes 1; 5 is more than 1, so the result is (11, 1). Needs
        // prospectRewards to be loaded first.
        int goalScore = score;

        List<int> gemGoalRewards = new List<int>();

         foreach (OutpostReward outpostReward in _data.prospectRewards.rewards)
         {
            if (outpostReward.metric == metric)
            {
                gemGoalRewards.Add(outpostReward.goal);
            }
         }

        for (int i = 0; i < gemGoalRewards.Count; i++)
        {
            int rewardCount = gemGoalRewards[i];

            if (rewardCount > goalScore)
            {
                break;
            }

            goalScore -= rewardCount;

            // Setting i to -1 lets the loop's increment restart at index 0.
            if (i == gemGoalRewards.Count - 1)
            {
                i = -1;
            }
        }

        return (score - goalScore, goalScore);
    }

    void GetStoredScoresFromServer()
    {
        u.Server.Send<PlayerOutpostMetricScores>(string.Format("player/{0}/outposts/scores", LoginManager.ugid), OnGetPlayerOutpostScoresResponse);
    }

    void OnGetPlayerOutpostScoresResponse(PlayerOutpostMetricScores playerOutpostMetricScores)
    {
		// Uses the first matching lobby2 bees entry, or 0 when there is none; the float value is
		// truncated to int.
		_data.score = (int) GetValueOf("lobby2", "bees", playerOutpostMetricScores);

        _components.beeCountLabel.text = _data.score.ToString();
    }

    float GetValueOf(string outpost, string metric, PlayerOutpostMetricScores playerOutpostMetricScores)
    {
        foreach (PlayerOutpostMetricScores.Score score in playerOutpostMetricScores.scores)
        {
            if (score.outpost == outpost && score.metric == metric)
            {
                return score.value;
            }
        }

        return 0;
    }

    void StoreScoreOnServer()
    {
        StoreScoreOnServer(LeaderboardManager.activeLevelSafeName, "bees", _data.score);
    }

    void StoreScoreOnServer(string outpost, string metric, float value)
    {
        WWWForm formData = new WWWForm();
        // The score is sent as text in a form field, and the response callback does nothing.
        formData.AddField("score", value.ToString());

        u.Server.Send<StorePlayerOutpostMetric>(string.Format("player/{0}/outpost/{1}/metric/{2}/score/store", LoginManager.ugid, outpost, metric), formData, delegate (StorePlayerOutpostMetric storePlayerOutpostMetric) {

        });
    }

    internal void GetTargetScore()
    {
        LeaderboardManager.GetRewardableMetrics("lobby2", RewardableMetricsResponseHandler);
    }

    void RewardableMetricsResponseHandler(GetOutpostRewardResponse rewardResponse)
    {
        if (rewardResponse != null && rewardResponse.rewards != null)
        {
            // Only the first reward's goal is used as the threshold for the sufficient dialogue
            // and for hasEnoughScore.
            _data.targetScore = rewardResponse.rewards[0].goal;

            // replacedCountString is the placeholder that is swapped for the target number in each
            // dialogue.
            _components.newPlayerDialogue.Replace(_data.replacedCountString, _data.targetScore.ToString());
            _components.insufficientScoreDialogue.Replace(_data.replacedCountString, _data.targetScore.ToString());
            _components.sufficientScoreDialogue.Replace(_data.replacedCountString, _data.targetScore.ToString());
        }
    }

    void ClaimOnServer()
    {
        (int, int) turnInScore = GetTurnInScore("bees", _data.score);
        // Only the remainder stays as the score; the turned-in count goes to the post-match
        // window.
        _data.score = turnInScore.Item2;

        SingleWindow<OutpostMiniGamePostMatch>.instance.Show("lobby2", "bees", string.Empty, turnInScore.Item1, 0, PostMatchType.Bees, () => { });

        // Stores the reduced score so the server value matches the remainder.
        StoreScoreOnServer();

        _components.beeCountLabel.text = _data.score.ToString();
    }

    public void UE_Clap()
    {
        // The clap animation is triggered only while the sufficient-score dialogue is active.
        if (_components.activeCharacterDialogueSequence == _components.sufficientScoreDialogue)
        {
            TriggerSelectorAnimation(_components.selector, "emoteClap");
        }
    }

    public void UE_TurnInBees()
    {
        ClaimOnServer();

        UGen.GALogEvent("FindersBeeTradeIn");
    }

    public void UE_ExitDialogue()
    {
        _components.activeCharacterDialogueSequence.ForceComplete();
    }
}
