/*
 * Shows the results window after an outpost minigame ends. Show posts the score to two services:
 * it builds a context-server leaderboard record for non-Bees matches, and it sends an HTTP score
 * request whose reply holds the rewards. It then fills in the score, all-time-best and placement
 * views. The reward reply arrives asynchronously, so OnRewardsServerResponse builds the reward
 * elements later, and leaderboard-change messages, handled by the callback registered in Awake,
 * update the place and the rise/fall arrow. UE_Continue steps through the chest and reward views
 * before Hide and the completion callback, and all per-match state lives in _data.
 */
using System;
using System.Collections.Generic;
using Daldatec;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvviNex;

sealed class OutpostMiniGamePostMatch : SingleWindow<OutpostMiniGamePostMatch>
{
	/// <summary>
	/// Inspector-assigned scene references; the rewards list records every reward element
	/// instantiated so ClearRewards can destroy them before the next match.
	/// </summary>
	[Serializable]
	class Components
	{
		[SerializeField] internal GameObject youDiedContainer = null;
		[SerializeField] internal GameObject youreOutContainer = null;
		[SerializeField] internal GameObject finishedContainer = null;
		[SerializeField] internal GameObject scoreContainer = null;
		[SerializeField] internal GameObject scoreDetailsContainer = null;
		[SerializeField] internal GameObject chestContainer = null;
		[SerializeField] internal GameObject rewardsContainer = null;
		[SerializeField] internal GameObject continueButton = null;
		[SerializeField] internal GameObject backgroundImage = null;
		[SerializeField] internal RectTransform rewardContainer = null;
		[SerializeField] internal TextMeshProUGUI scoreTitleLabel = null;
		[SerializeField] internal TextMeshProUGUI scoreLabel = null;
		[SerializeField] internal TextMeshProUGUI allTimeBestLabel = null;
		[SerializeField] internal GameObject placeContainer = null;
		[SerializeField] internal TextMeshProUGUI placeLabel = null;
		[SerializeField] internal Image placeImage = null;
		[SerializeField] internal Image placeRiseFallImage = null;
		[SerializeField] internal TextMeshProUGUI highestChestLabel = null;
		[SerializeField] internal GameObject chest = null;
		[SerializeField] internal Animator chestAnimator = null;
		[SerializeField] internal GameObject chestEffect = null;
		internal List<EndOfMatchReward> rewards = new List<EndOfMatchReward>();
	} [SerializeField] Components _components;

	/// <summary>
	/// Per-match state written by Show and read by UE_Continue and the message handler registered
	/// in Awake.
	/// </summary>
	[Serializable]
	class Data
	{
		internal string outpost;
		internal string metric;
		internal int chestLevel;
		[SerializeField] internal Sprite riseSprite = null;
		[SerializeField] internal Sprite fallSprite = null;
		/// <summary>
		/// Raw reward tiers from the server; the outer length is used as the number of chest levels
		/// claimed in analytics.
		/// </summary>
		internal PackageYield[][] minigameRewards;
		[SerializeField] internal Sprite firstPlaceEmblem = null;
		[SerializeField] internal Sprite secondPlaceEmblem = null;
		[SerializeField] internal Sprite lowPlacementEmblem = null;
		internal Action onCompleteAction;
		/// <summary>
		/// False until the first UE_Continue press reveals the rewards, so the next press closes
		/// the window.
		/// </summary>
		internal bool sawRewards;
		/// <summary>
		/// Lets UE_Continue show rewards even when chestLevel is 0.
		/// </summary>
		internal bool hideChestButShowRewards;
	} [SerializeField] Data _data;

	/// <summary>
	/// progressElement shows pip progress toward a total (blocks, gadgets); rewardElement shows an
	/// icon and a quantity (tokens and other kinds).
	/// </summary>
	[Serializable]
	class Prefabs
	{
		[SerializeField] internal EndOfMatchReward progressElement = null;
		[SerializeField] internal EndOfMatchReward rewardElement = null;
	} [SerializeField] Prefabs _prefabs;

	[Serializable]
	class Events
	{
		[SerializeField] internal UnityEngine.Events.UnityEvent onRewardsReady = null;
		[SerializeField] internal UnityEngine.Events.UnityEvent onShowRewards = null;
		[SerializeField] internal UnityEngine.Events.UnityEvent onShowRewardsWithoutChest = null;
	} [SerializeField] Events _events;

	/// <summary>
	/// Registers the leaderboard-change handler once per instance, not once per Show.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		OnLeaderboardChange();
	}

	public static bool IsActive
	{
		get { return instance && instance.IsOpen; }
	}

	/// <summary>
	/// Push here pairs with Pop in Hide.
	/// </summary>
	internal void Show(string outpost, string metric, string title, float score, int highestChestLevel, PostMatchType outpostPostMatchType, Action onComplete)
	{
		Push(false);
		bool isRace = outpostPostMatchType == PostMatchType.Race;
		bool isSpeedway = outpostPostMatchType == PostMatchType.Race;
		bool isMovement = outpostPostMatchType == PostMatchType.Race;
		bool isBees = outpostPostMatchType == PostMatchType.Bees;

		if(!isBees)
		{
			SyncWithContext(outpost, metric, score);
		}

		// The reward request completes asynchronously, so reward elements appear only when
		// OnRewardsServerResponse runs, possibly after this method returns.
		SyncWithServer(outpost, metric, isMovement ? 1f : score);

		_data.outpost = outpost;
		_data.metric = metric;
		_data.sawRewards = false;
		ClearRewards();

		// Bees matches hide every panel, store no completion callback and fire
		// onShowRewardsWithoutChest at once; the return skips all score and leaderboard UI.
		if(isBees)
		{
			_data.onCompleteAction = null;
			_data.chestLevel = 0;
			_data.hideChestButShowRewards = false;
			_components.backgroundImage.SetActive(true);
			_components.chestEffect.SetActive(false);
			_components.chestContainer.SetActive(false);
			_components.scoreContainer.SetActive(false);
			_components.scoreDetailsContainer.SetActive(false);
			_components.rewardsContainer.SetActive(false);
			_components.continueButton.SetActive(false);
			_components.chest.SetActive(false);
		
			_components.youDiedContainer.SetActive(false);
			_events.onShowRewardsWithoutChest.Invoke();
			return;
		}
		_data.onCompleteAction = onComplete;
		_data.hideChestButShowRewards = isRace;

		_components.backgroundImage.SetActive(true);
		_components.chestEffect.SetActive(false);
		_components.chestContainer.SetActive(false);
		_components.scoreContainer.SetActive(false);
		_components.scoreDetailsContainer.SetActive(true);
		_components.rewardsContainer.SetActive(false);
		_components.continueButton.SetActive(false);
		_components.chest.SetActive(false);
		_components.youDiedContainer.SetActive(true);

		SetOutType(outpostPostMatchType);

		_components.scoreLabel.text = SingleMonoBehaviour<LeaderboardManager>.instance.scoreFormater(score);
		_components.scoreTitleLabel.text = title;
		_components.highestChestLabel.text = highestChestLevel.ToString();
		// chestLevel decides in UE_Continue whether the chest is opened.
		_data.chestLevel = highestChestLevel;

		float allTimeBestScore = SingleMonoBehaviour<LeaderboardManager>.instance.GetAllTimeBestScore(outpost, metric);

		// A stored best of 0 or less counts as none, so the score is shown as the new best.
		// Otherwise, when isSpeedway is false, the stored best stays if it is at least the score
		// (best 120, score 100 gives "ALL TIME BEST: 120"); when isSpeedway is true, it stays if
		// it is at most the score.
		if (allTimeBestScore > 0.0f && (!isSpeedway && allTimeBestScore >= score || isSpeedway && allTimeBestScore <= score))
		{
			_components.allTimeBestLabel.text = "ALL TIME BEST: " + SingleMonoBehaviour<LeaderboardManager>.instance.scoreFormater(allTimeBestScore);
		}
		else
		{
			_components.allTimeBestLabel.text = "NEW ALL TIME BEST: " + SingleMonoBehaviour<LeaderboardManager>.instance.scoreFormater(score);
		}

		int position = SingleMonoBehaviour<LeaderboardManager>.instance.GetCurrentPosition(_data.outpost, _data.metric);

		// Hidden when no placement exists (position 0 or below).
		_components.placeContainer.SetActive(position > 0);

		Sprite emblem = _data.lowPlacementEmblem;

		// Position 1 gets the first-place emblem, 2 the second-place one, 3 and above the low
		// emblem; 0 or below also lands here, but the container is hidden then.
		if(position < 3)
		{
			emblem = (position == 1 ? _data.firstPlaceEmblem : _data.secondPlaceEmblem);
		}

		_components.placeImage.sprite = emblem;
		_components.placeLabel.text = position.ToString();

		// The arrow stays hidden until a LeaderboardChange message supplies the delta.
		_components.placeRiseFallImage.gameObject.SetActive(false);


		// Resets the chest to closed; AnimateChest fires "open" later.
		_components.chestAnimator.SetTrigger("close");
		_components.chestEffect.SetActive(true);

		LeaderboardLegendElement nearBy = SingleMonoBehaviour<LeaderboardLegends>.instance.GetClosestToScore(score, isSpeedway);

		// Analytics only; it records whether the closest legend is first and always records a top
		// time-trial player for Race.
		if(nearBy != null && outpostPostMatchType == PostMatchType.Race)
		{
			if(SingleMonoBehaviour<LeaderboardLegends>.instance.GetPositionByLeaderboardLegendElement(nearBy) == 1)
			{
				UGen.GALogEvent("TopChallenger");
			}

			UGen.GALogEvent("TopTimeTrailPlayer");
		}

		// When the legends board is visible, the player's score replaces the nearby entry and the
		// board enters inspecting mode. Score details and background are hidden so the board shows
		// through; Hide undoes this with SetInspecting(false) and ResetReplacement.
		if(SingleMonoBehaviour<LeaderboardLegends>.instance.gameObject.activeSelf && nearBy != null)
		{
			nearBy.gameObject.SetActive(true);
			SingleMonoBehaviour<LeaderboardLegends>.instance.Replace(nearBy, new LeaderboardLegendRepsonse.Legend{value = score, position = nearBy.legend.position, metric = metric, ugid = LoginManager.ugid});
			SingleMonoBehaviour<LeaderboardLegends>.instance.SetInspecting(true);
			_components.scoreDetailsContainer.SetActive(false);
			_components.backgroundImage.SetActive(false);
		}		
	}

	internal void Hide()
	{
		Pop();
		SingleMonoBehaviour<LeaderboardLegends>.instance.SetInspecting(false);
		UGen.ClearOutline(SingleMonoBehaviour<LeaderboardLegends>.instance.gameObject);
		SingleMonoBehaviour<LeaderboardLegends>.instance.ResetReplacement();
	}

	/// <summary>
	/// Back or escape input is ignored, so the window closes only through UE_Continue.
	/// </summary>
	public override void OnEscapeBack()
	{
		// nothing
	}

	void SetOutType(PostMatchType outpostPostMatchType)
	{
		_components.youreOutContainer.SetActive(outpostPostMatchType == PostMatchType.BackyardBrawl);
		_components.finishedContainer.SetActive(outpostPostMatchType == PostMatchType.Race);
	}

	/// <summary>
	/// Builds a leaderboard record from the outpost, the metric, the player's ugid, the value, a
	/// local-time RFC 3339 timestamp and an empty JSON data object; the string ids are created on
	/// the builder before the record that uses them.
	/// </summary>
	internal void SyncWithContext(string outpost, string metric, float value)
	{
		u.ContextServer.SendRequest<LeaderboardRecord>(builder =>
		{
			var outpostId = builder.CreateString(outpost);
			var metricId = builder.CreateString(metric);
			var timestampId = builder.CreateString(UGen.ToRfc3339String(DateTime.Now));
			var dataId = builder.CreateString("{}");

			// A personal leaderboard refresh is requested while the request is being built.
			SingleMonoBehaviour<LeaderboardManager>.instance.GetPersonalLeaderboardFromServer();

			return LeaderboardRecord.CreateLeaderboardRecord(builder, outpostId, metricId, (ulong)LoginManager.ugid, value, timestampId, dataId);
		});
	}

	/// <summary>
	/// Posts the score to a route built from ugid, outpost and metric; OnRewardsServerResponse
	/// handles the reply.
	/// </summary>
	internal void SyncWithServer(string outpost, string metric, float value)
	{
		ClearRewards();

		var metaData = new WWWForm();

		// Invariant culture keeps a dot as decimal separator in every locale, e.g. 12.5 stays
		// "12.5" and never becomes "12,5".
		metaData.AddField("score", value.ToString(System.Globalization.CultureInfo.InvariantCulture));

		u.Server.Send<ClaimOutpostRewardResponse>
		(
			"player/" + LoginManager.ugid + "/outpost/" + outpost + "/metric/" + metric + "/score",
			metaData,
			OnRewardsServerResponse
		);
	}

	/// <summary>
	/// Flattens the reward tiers into one list and merges duplicates, then creates one UI element
	/// per merged reward, rebuilds the layout and fires onRewardsReady. It finally logs analytics
	/// and refreshes the marketplace and inventory.
	/// </summary>
	void OnRewardsServerResponse(ClaimOutpostRewardResponse rewardResponse)
	{
		_data.minigameRewards = rewardResponse.rewards;
		List<PackageYield> finalRewards = new List<PackageYield>();
		for(int i = 0; i < _data.minigameRewards.Length; ++i)
		{
			for(int j = 0; j < _data.minigameRewards[i].Length; ++j)
			{
				PackageYield packageYield = _data.minigameRewards[i][j];
				Debug.LogError(" ==== ==== ==== ==== packageYield, kind: " + packageYield.kind + ", pkey: " + packageYield.pkey + ", qty: " + packageYield.quantity);
				// Entries without a pkey, except kind "pip", merge by kind: two "coins" entries of
				// 5 and 10 become one of 15.
				if (packageYield.kind != "pip" && packageYield.pkey.IsNullOrEmpty())
				{
					PackageYield sameKindNoPkey = finalRewards.Find(p => p.kind == packageYield.kind && p.pkey.IsNullOrEmpty());
					if (sameKindNoPkey != null)
					{
						// The quantity is added into the first matching entry kept, which is the
						// object from the response array.
						sameKindNoPkey.quantity += packageYield.quantity;
					} else
					{
						finalRewards.Add(_data.minigameRewards[i][j]);
					}
				} else
				{
					// All other entries merge by pkey alone.
					PackageYield samePkey = finalRewards.Find(p => p.pkey == packageYield.pkey);
					if (samePkey != null)
					{
						samePkey.quantity += packageYield.quantity;
					}
					else
					{
						finalRewards.Add(_data.minigameRewards[i][j]);
					}
				}
			}
		}
		for(int i = 0; i < finalRewards.Count; ++i)
		{
			CreateReward(finalRewards[i]);
		}

		// Lays out the new children before listeners of onRewardsReady react.
		SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(_components.rewardContainer);
		_events.onRewardsReady.Invoke();

		// Thresholds on the tier count: 1 tier meets L1, 3 tiers meet L1 to L3.
		if(GameStateManager.IsPvPOutpost)
		{
			UGen.GALogCohortEventWithCondition("SurvivalCacheClaimed", _data.minigameRewards.Length > 0);
			UGen.GALogCohortEventWithCondition("D0SurvivalCacheClaimed", _data.minigameRewards.Length > 0 && LoginManager.IsD0);
			UGen.GALogCohortEventWithCondition("L1SurvivalCacheClaimed", _data.minigameRewards.Length > 0);
			UGen.GALogCohortEventWithCondition("L2SurvivalCacheClaimed", _data.minigameRewards.Length > 1);
			UGen.GALogCohortEventWithCondition("L3SurvivalCacheClaimed", _data.minigameRewards.Length > 2);
		}

		if(GameStateManager.IsDiscoveryOutpost)
		{
			UGen.GALogEventWithCondition("L1FindersChestClaimed", _data.minigameRewards.Length > 0);
			UGen.GALogEventWithCondition("L2FindersChestClaimed", _data.minigameRewards.Length > 1);
			UGen.GALogEventWithCondition("L3FindersChestClaimed", _data.minigameRewards.Length > 2);
		} else if(GameStateManager.IsMovementOutpost)
		{
			UGen.GALogEventWithCondition("L1SpeedwayChestClaimed", _data.minigameRewards.Length > 0);
			UGen.GALogEventWithCondition("L2SpeedwayChestClaimed", _data.minigameRewards.Length > 1);
			UGen.GALogEventWithCondition("L3SpeedwayChestClaimed", _data.minigameRewards.Length > 2);
		}
		MarketplaceController.instance.RefreshAfterClaim();
		InventoryManager.UpdateInventory(InventoryType.None, true);
	}

	/// <summary>
	/// The handler runs for every global context message but acts only on LeaderboardChange. It
	/// uses the outpost and metric from the latest Show. The rise sprite is chosen when position is
	/// at most delta, e.g. position 3 with delta 5.
	/// </summary>
	void OnLeaderboardChange()
	{
		u.ContextServer.RegisterGlobalMessageHandler
		(
			(response) =>
			{
				if (response.BodyType == Response.LeaderboardChange)
				{
					SingleMonoBehaviour<LeaderboardManager>.instance.GetActiveOutpostLegends();
					SingleMonoBehaviour<LeaderboardManager>.instance.GetProfileData();
					int position = SingleMonoBehaviour<LeaderboardManager>.instance.GetCurrentPosition(_data.outpost, _data.metric);
					int delta = SingleMonoBehaviour<LeaderboardManager>.instance.GetDeltaPosition(_data.outpost, _data.metric);
					_components.placeLabel.text = position.ToString();
					_components.placeRiseFallImage.gameObject.SetActive(true);
					_components.placeRiseFallImage.sprite = (position <= delta ? _data.riseSprite : _data.fallSprite);
					_components.placeContainer.SetActive(true);
				}
			}
		);
	}


	/// <summary>
	/// Chooses the element by kind and appends every created element to the rewards list for
	/// ClearRewards. Tokens and unmatched kinds get a plain reward; blocks and gadgets get pip
	/// progress, current plus gained over total.
	/// </summary>
	EndOfMatchReward CreateReward(PackageYield packageYield)
	{
		if (packageYield.kind == "progression.token")
		{
			// int.Parse throws if the pkey is not numeric.
			TokenRecord.Type token = (TokenRecord.Type) int.Parse(packageYield.pkey);
			var itemIcon = SingleMonoBehaviour<DataCollectionManager>.instance.TokenData.GetTokenSprite(token);
			var endOfMatchReward = Instantiate(_prefabs.rewardElement.gameObject, _components.rewardContainer, false).GetComponent<EndOfMatchReward>();
			endOfMatchReward.PopulateAsReward(itemIcon, packageYield.quantity, -1);
			endOfMatchReward.UE_IntroComplete();
			_components.rewards.Add(endOfMatchReward);
			return endOfMatchReward;
		}

		if (packageYield.kind == "blocks.pip" || packageYield.kind == "blocks.block")
		{
			VoxelMetadata metadata = VoxelMetadataCollection.GetItem(packageYield.pkey);
			var endOfMatchReward = Instantiate(_prefabs.progressElement.gameObject, _components.rewardContainer, false).GetComponent<EndOfMatchReward>();
			endOfMatchReward.PopulateAsBlockProgressive(metadata, metadata.CurrentPipsObtained + packageYield.quantity,
				metadata.TotalPipsRequired, false, packageYield.pkey);
			endOfMatchReward.UE_IntroComplete();
			_components.rewards.Add(endOfMatchReward);
			return endOfMatchReward;
		}

		// Any remaining kind with a non-empty pkey is treated as a gadget too.
		if (packageYield.kind == "gadgets.pip" || packageYield.kind == "gadgets.credits" || !packageYield.pkey.IsNullOrEmpty())
		{
			GadgetRecord gadgetRecord = InventoryManager.GetGadgetRecordByFriendlyId(packageYield.pkey);
			// The error is logged and no element is created for this reward.
			if (gadgetRecord == null)
			{
				Debug.LogError("NO gadget data, pkey: " + packageYield.pkey);
				return null;
			}

			var endOfMatchReward = Instantiate(_prefabs.progressElement.gameObject, _components.rewardContainer, false).GetComponent<EndOfMatchReward>();
			var isCredits = packageYield.kind == "gadgets.credits";
			endOfMatchReward.PopulateAsProgressive(gadgetRecord.GadgetSprite, gadgetRecord.CurrentPipsObtained + packageYield.quantity, 
				gadgetRecord.TotalPipsRequired, isCredits, packageYield.pkey);
			// Credits keep the gadget progress and add a substitute icon and quantity.
			if (isCredits)
			{
				var itemIcon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon(packageYield.kind);
				endOfMatchReward.PopulateSubstitute(itemIcon, packageYield.quantity);
			}
			endOfMatchReward.UE_IntroComplete();
			_components.rewards.Add(endOfMatchReward);
			return endOfMatchReward;
		}

		// Reached only by kinds without a pkey that match no branch above.
		var rewardEndOfMatchReward = Instantiate(_prefabs.rewardElement.gameObject, _components.rewardContainer, false).GetComponent<EndOfMatchReward>();
		var icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon(packageYield.kind);
		rewardEndOfMatchReward.PopulateAsReward(icon, packageYield.quantity, -1);
		rewardEndOfMatchReward.UE_IntroComplete();
		_components.rewards.Add(rewardEndOfMatchReward);
		return rewardEndOfMatchReward;
	}

	/// <summary>
	/// The first press shows rewards when a chest level exists (the chest opens one second later)
	/// or when hideChestButShowRewards is set; otherwise it closes at once. A press after rewards
	/// were seen hides the window and runs the completion callback.
	/// </summary>
	public void UE_Continue()
	{
		if(_data.sawRewards)
		{
			Hide();
			if(_data.onCompleteAction != null)
			{
				_data.onCompleteAction();
			}
		}
		else
		{
			if (_data.chestLevel > 0)
			{
				_components.backgroundImage.SetActive(true);
				_data.sawRewards = true;
				_events.onShowRewards.Invoke();
				// Invoke looks the method up by name, so renaming AnimateChest stops the chest
				// opening without a compile error.
				Invoke("AnimateChest", 1f);
				return;
			}
			else if(_data.hideChestButShowRewards)
			{
				_components.backgroundImage.SetActive(true);
				_data.sawRewards = true;
				_events.onShowRewardsWithoutChest.Invoke();
				return;
			}

			Hide();
			if(_data.onCompleteAction != null)
			{
				_data.onCompleteAction();
			}
		}
	}

	void AnimateChest()
	{
		_components.chestAnimator.SetTrigger("open");
		_components.chestEffect.SetActive(true);
	}

	/// <summary>
	/// Destroys the instantiated elements and empties the list so they are not destroyed twice.
	/// </summary>
	void ClearRewards()
	{
		foreach (var reward in _components.rewards)
		{
			Destroy(reward.gameObject);
		}
		_components.rewards.Clear();
	}
}
