/*
 * Drives the backyard brawl HUD. Populate resets the score state from a reward list. AddScore adds
 * each kill to a running total and to a per-tier counter, and TryStepGoal turns each full tier
 * into an unlock before DisplayProgressData redraws the labels and the meter. Update sets the
 * button and matchmaking visibility every frame from the displayed score. The kill feed reuses a
 * fixed pool of items, and the two UE_ handlers end the mini game, one of them only after a
 * confirmation dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

using MiniGame;
using System;
using static LoadoutManager;

internal sealed class HUDBackyardBrawl : HUDBehaviour<HUDBackyardBrawl>
{
	[Serializable]
	class Components
	{
		[SerializeField]
		internal GameObject container;
		[SerializeField]
		internal GameObject hudContainer;
		[SerializeField]
		internal GameObject matchingContainer;
		[SerializeField]
		internal TextMeshProUGUI scoreLabel;
		[SerializeField]
		internal TextMeshProUGUI unlockLabel;
		[SerializeField]
		internal Image targetUnlockMeter;
		[SerializeField]
		internal GameObject safeZone;
		[SerializeField]
		internal GameObject bigBaddie;
		[SerializeField]
		internal GameObject bigBaddieDeath;
		[SerializeField]
		internal GameObject endStreakButton;
		[SerializeField]
		internal GameObject exitButton;
		[SerializeField]
		internal List<OutpostMiniGameKillFeedItem> outpostMiniGameKillFeedItems;
	}

	[Serializable]
    class Data
    {
		[SerializeField]
		internal Vector2 meterRange;
		/// <summary>
		/// Index into outpostRewards for the current tier. It wraps back to 0 after the last entry,
		/// while displayedGoal counts every unlock without wrapping.
		/// </summary>
		internal int goal;
		internal int displayedGoal;
		/// <summary>
		/// Score earned toward the current tier only. Any overflow past a tier is carried over, so
		/// after TryStepGoal it stays below targetScore.
		/// </summary>
		internal int goalScore;
		internal int displayedScore;
		internal OutpostReward[] outpostRewards;
		internal string outpost;
		internal string metric;
		/// <summary>
		/// Points needed for the current tier, or 10 while no reward list has been supplied.
		/// </summary>
		internal int targetScore
		{
			get
			{
				if (outpostRewards == null)
				{
					return 10;
				}

                return outpostRewards[goal].goal;
			}
		}
    }

	[Serializable]
	class Events
	{
		[SerializeField]
		internal UnityEvent onObtainScorePoint;
		[SerializeField]
		internal UnityEvent onUnlockChest;
	}

	[SerializeField]
	Components _components;
	[SerializeField]
	Data _data;
	[SerializeField]
	Events _events;

	protected override GameObject container { get { return _components.container; } }

	protected override void Awake()
	{
		base.Awake();
	}

	void Update()
	{
		UpdateVisibility();
	}

    private void UpdateVisibility()
    {
		_components.matchingContainer.SetActive(!SingleMonoBehaviourAuto<MatchQueue>.instance.isActive && !GameStateManager.instance.menuOn);
		// The exit and end-streak buttons never show together: exit shows only before any score,
		// and end streak shows once the score is positive.
		_components.exitButton.SetActive(_data.displayedScore == 0);
		_components.endStreakButton.SetActive(_data.displayedScore > 0);
    }

    internal void SetVisible(bool all, bool safeZone = false)
	{
		if (all)
		{
			CameraManager.uiCamera.fieldOfView = 1f;
		}

		_components.safeZone.SetActive(safeZone);
		_components.hudContainer.SetActive(all);
		SingleMonoBehaviourAuto<MinimapController>.instance.gameObject.SetActive(all);
	}

	internal override void RefreshForContext()
	{
		container.SetActive(GameStateManager.IsPvPOutpost);
	}

	internal override void Refresh()
	{

	}

	/// <summary>
	/// Must run before scoring, because TryStepGoal logs an error and returns without unlocking
	/// while outpostRewards is null.
	/// </summary>
	internal void Populate(OutpostReward[] outpostRewards)
    {
		_data.outpost = LeaderboardManager.activeLevelSafeName;
		_data.metric = "kills";
		_data.outpostRewards = outpostRewards;
		_data.goalScore = 0;
		_data.goal = 0;
		_data.displayedGoal = 0;
		_data.displayedScore = 0;
		DisplayProgressData();
	}

	internal void ShowBigBaddieMessage()
    {
		_components.bigBaddie.SetActive(BackyardBrawlMiniGame.SessionIsActive);
	}

	internal void ShowBigBaddieDeathMessage()
    {
		_components.bigBaddieDeath.SetActive(BackyardBrawlMiniGame.SessionIsActive);
    }

    internal void AddScore(int value)
	{
		_events.onObtainScorePoint.Invoke();

		_data.displayedScore += value;
		_data.goalScore += value;

		// DisplayProgressData below rewrites this label with displayedScore, so the tier score
		// written here does not stay on screen.
		_components.scoreLabel.text = _data.goalScore.ToString();

		TryStepGoal();
		DisplayProgressData();
	}

    internal int GetScore()
    {
        return _data.displayedScore;
    }

    internal int GetGoal()
    {
        return _data.displayedGoal;
    }

    void TryStepGoal()
	{
		if (_data == null || _data.outpostRewards == null)
		{
			Debug.LogError("Outpost rewards not set!");
			return;
		}

		// Loops so that one large AddScore can unlock several tiers. Example with goals [5, 10]
		// and goalScore 12: tier 0 unlocks leaving 7, goal becomes 1, and 7 is below 10, so the
		// loop stops with displayedGoal 1.
		while (_data.goalScore >= _data.targetScore)
		{
			// Any score above the goal is carried into the next tier.
			_data.goalScore -= _data.targetScore;

			UnlockReward(_data.goal++);

			if (_data.goal > _data.outpostRewards.Length - 1)
			{
				_data.goal = 0;
			}

			_data.displayedGoal++;

			DisplayProgressData();
		}
	}

	void UnlockReward(int reward)
    {
		_events.onUnlockChest.Invoke();
		PlayerCharacter.localInstance.WeaponReload(true);
	}

	void DisplayProgressData()
	{
		_components.unlockLabel.text = _data.displayedGoal.ToString();
		_components.scoreLabel.text = _data.displayedScore.ToString();

		// The meter maps the tier fraction into meterRange, so 7 of 10 sits 70 percent of the way
		// from x to y.
		_components.targetUnlockMeter.fillAmount = Mathf.Lerp
		(
			_data.meterRange.x,
			_data.meterRange.y,
			(float)_data.goalScore / _data.targetScore
		);
	}

	internal void RegisterKillForKillFeed(BackyardBrawlTarget backyardBrawlTarget, bool isAssist, int points)
    {
		OutpostMiniGameKillFeedItem outpostMiniGameKillFeedItem = null;

		// The loop does not break, so the last inactive item in list order is the one chosen.
		foreach (OutpostMiniGameKillFeedItem components in _components.outpostMiniGameKillFeedItems)
        {
			if (!components.gameObject.activeSelf)
			{
				outpostMiniGameKillFeedItem = components;
			}
        }

		// When every item is active, the last item, which is the most recently reused one, is
		// overwritten. The list must not be empty, or this indexer throws.
		if (outpostMiniGameKillFeedItem == null)
        {
			outpostMiniGameKillFeedItem = _components.outpostMiniGameKillFeedItems[_components.outpostMiniGameKillFeedItems.Count - 1];
        }
        else
        {
			// Moving the chosen item to the end keeps the list ordered by most recent use.
			_components.outpostMiniGameKillFeedItems.Remove(outpostMiniGameKillFeedItem);
			_components.outpostMiniGameKillFeedItems.Add(outpostMiniGameKillFeedItem);
		}

		outpostMiniGameKillFeedItem.Populate(backyardBrawlTarget, isAssist, points);
	}

	internal void ClearKillFeed()
    {
		foreach (OutpostMiniGameKillFeedItem outpostMiniGameKillFeedItem in _components.outpostMiniGameKillFeedItems)
        {
			outpostMiniGameKillFeedItem.gameObject.SetActive(false);
		}
	}

	public void UE_EndStreak()
    {
		// The confirm callback ends the mini game. The cancel button is given no action.
		SingleModalContent<DialogBox>.instance.Open
		(
			"End Survival Streak?",
			() =>
			{
				MiniGameS<BackyardBrawlMiniGame>.instance.EndMiniGame(() =>
				{
				});
			},
			"End Streak",
			default (Action),
			"Cancel",
			false
		);

		SingleModalContent<DialogBox>.instance.UseSecondaryText("Ending this streak will return you to the Safe Zone \n and reward any Survival Chests earned.");
	}

	public void UE_Exit()
    {
		// Ends the mini game with no confirmation. UpdateVisibility shows this button only while
		// the displayed score is 0.
		MiniGameS<BackyardBrawlMiniGame>.instance.EndMiniGame(() =>
		{
		});
	}
}
