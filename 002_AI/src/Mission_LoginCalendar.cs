/*
 * Holds two windows driven by server responses. LoginCalendarWheel claims the interval reward
 * named by BACKEND_IDENTIFIER_STRING whenever it is pushed. It then fetches the interval state
 * again and fills in the countdown, the main reward and random filler slots. LoginCalendar shows a
 * seven-day login track: Populate lays the days out once, TryShow opens the window, and a plain
 * claim or an ad-backed bonus claim marks today's item and invokes onClaimed.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

#pragma warning disable 0618

internal sealed class LoginCalendarWheel : SingleWindow<LoginCalendarWheel>
{
	private const string BACKEND_IDENTIFIER_STRING = "bonus";
	[SerializeField] private Components  _components;
	[SerializeField] private Data        _data;
	[SerializeField] private Events      _events;

	/// <summary>
	/// True only once a response has arrived that still lists the reward. UE_Claim clears the
	/// response, so this reads false until the next SyncWithServer reply.
	/// </summary>
	internal bool available => this._data.intervalRewardsResponse != null && this._data.intervalRewardsResponse.CheckAvailableByName(BACKEND_IDENTIFIER_STRING);

	public override void OnEscapeBack()
	{
	}

	public override void Push(bool isModal = false)
	{
		base.Push(isModal);

		// Opening the window is itself the claim. The server reply starts a fresh sync, and that
		// sync redraws the window.
		this.ClaimOnServer(BACKEND_IDENTIFIER_STRING);

		UGen.GALogEvent("BonusRewardClaimed");
	}

	private void Populate(IntervalRewardsResponse intervalRewardsResponse)
	{
		this._data.intervalRewardsResponse             = intervalRewardsResponse;
		var timeSpan = intervalRewardsResponse.GetTimeSpanByName(BACKEND_IDENTIFIER_STRING);
		this._components.countdownToNextReward.text = $"{timeSpan.Hours}hr {timeSpan.Minutes}min";

		// While the window is open, only the countdown changes. The sync started by the claim in
		// Push therefore does not reshuffle the rewards on screen.
		if (this.IsOpen) return;


		// Only the first combined reward is used. It fills both the preview and the claim view.
		foreach (var pair in this._data.intervalRewardsResponse.GetCombinedRewardsByName(BACKEND_IDENTIFIER_STRING))
		{
			var kindIcon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetKindIcon(pair.Key, pair.Value);

			this._components.rewardImage.sprite = kindIcon;
			this._components.rewardLabel.text = pair.Value.ToString();

			this._components.claimRewardImage.sprite = kindIcon;
			this._components.claimRewardLabel.text = pair.Value + "";

			break;
		}

		// Slot 0 is skipped and keeps what the scene gave it. labels needs at least as many
		// entries as images.
		for (var i = 1; i < this._components.images.Count; i++)
		{
			var (sprite, count) =   this.GetRandomSet();
			this.PopulateSlot(i, sprite, count);
		}
	}

	public void UE_Claim()
	{
		this._data.intervalRewardsResponse = null;
		this.Pop();
	}

	/// <summary>
	/// Picks a random kind, then a random quantity for it. Random.Range with int arguments excludes
	/// the upper bound, so both indexes stay in range as long as neither array is empty.
	/// </summary>
	private (Sprite sprite, int quantity) GetRandomSet()
	{
		var index    = Random.Range(0, this._data.randomRewardData.Length);
		var data     = this._data.randomRewardData[index];
		index    = Random.Range(0, data.quantities.Length);
		var count    = data.quantities[index];
		var sprite = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetKindIcon(data.kind, count);
		return (sprite, count);
	}

	private void PopulateSlot(int index, Sprite sprite, int quantity)
	{
		this._components.images[index].sprite = sprite;
		this._components.labels[index].text   = quantity.ToString();
	}

	internal void SyncWithServer()
	{
		u.Server.Send<IntervalRewardsResponse>($@"player/{LoginManager.ugid}/interval/rewards", this.OnGetIntervalRewardsResponse);
	}

	private void OnGetIntervalRewardsResponse(IntervalRewardsResponse intervalRewardsResponse) { this.Populate(intervalRewardsResponse); }


	private void ClaimOnServer(string reward)
	{
		// The response body is not read. Success only triggers a re-sync and a marketplace
		// refresh.
		u.Server.Send<ClaimRewardResponse>($@"player/{LoginManager.ugid}/interval/reward/{reward}/claim", claimRewardResponse =>
		{
			this.SyncWithServer();
			SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
		});
	}

	[System.Serializable]
	private class Components
	{
		[SerializeField] internal List<Image>            images;
		[SerializeField] internal List<TextMeshProUGUI>  labels;
		[SerializeField] internal TextMeshProUGUI        countdownToNextReward;
		[SerializeField] internal Image                  rewardImage;
		[SerializeField] internal TextMeshProUGUI        rewardLabel;
		[SerializeField] internal Image                  claimRewardImage;
		[SerializeField] internal TextMeshProUGUI        claimRewardLabel;
	}

	[System.Serializable]
	private class Data
	{
		[System.Serializable]
		internal class RandomRewardData
		{
			[SerializeField] internal string kind;
			[SerializeField] internal int[]  quantities;
		}

		/// <summary>
		/// Filler pool for GetRandomSet, set in the inspector. intervalRewardsResponse is set only
		/// at runtime, by Populate.
		/// </summary>
		[SerializeField]                                 internal RandomRewardData[]      randomRewardData;
		                                                 internal IntervalRewardsResponse intervalRewardsResponse;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField] internal UnityEvent    onDisplayClaim;
	}
}

internal class LoginCalendar : SingleWindow<LoginCalendar>
{
	[SerializeField] private Components  _components;
	[SerializeField] private Events      _events;
	/// <summary>
	/// _allowShow gates TryShow, _populated lets Populate run only once, and _claimed blocks a
	/// second claim.
	/// </summary>
	private bool _allowShow = false;
	private int _track = 0;
	private int _selection = 0;
	private bool _populated;
	/// <summary>
	/// The server's 1-based day; the claim methods use _serverPosition - 1 as today's item index.
	/// </summary>
	private int _serverPosition = 0;
	private bool _claimed;

	private void ClaimOnServer(bool ad)
	{
 		var form = new WWWForm();
		form.AddField("track", this._track);
		form.AddField("choice", this._selection);
		// bool.ToString gives "True" or "False", so it is lower-cased to send "true" or "false".
		form.AddField("watch_ad", ad.ToString().ToLower());
		u.Server.Send<ClaimCalendarRewardResponse>($@"player/{LoginManager.ugid}/daily/rewards/claim", form, data =>
		{
			this.OnClaimed(data);
		});
	}


	public override void Push(bool isModal = false)
	{
		//HACK: make overmap clickable again
		if (OvermapManager.IsOverMapVisible &&
		    OvermapManager.IsScreenSpaceEnabled)
		{
			PersistantSingletonMonobehaviour<OvermapManager>.instance.EnableScreenSpaceView(false);
		}
		// Pop reverses this only if the view is still off while the map is visible.
		base.Push(isModal);
	}

	public override void OnEscapeBack()
	{
		// Backing out still claims the plain reward, once. UE_Claim does not close the window
		// itself.
		if (!this._claimed)
		{
			this.UE_Claim();
		}
	}

	public override void Pop()
	{
		//HACK: return overmap back to normal
		if (OvermapManager.IsOverMapVisible &&
		    !OvermapManager.IsScreenSpaceEnabled)
		{
			PersistantSingletonMonobehaviour<OvermapManager>.instance.EnableScreenSpaceView(true);
		}
		base.Pop();
	}

	internal void Populate(LoginCalendarResponse data)
	{
		// Later responses are ignored, so the calendar items are never filled twice.
		if(this._populated)return;

		this._serverPosition = data.position.Value;
      		// Converts the 1-based position to 0-based for the layout. Server day 3 gives position
      		// 2, so items 0 to 2 are shown and item 2 is today.
      		data.position = data.position - 1;
		this._track = data.id.Value;
		// A lifted comparison on a null days_since yields false, so a missing value blocks
		// showing.
		this._allowShow = data.days_since > 0 && data.days_since.HasValue;

		// Column 0 of each row is the SKU id. Today's id is the choice sent with the claim.
		this._selection = data.rewards.list[data.position.Value, 0];
		// Assumes seven days: loginCalendarItems and the reward rows each need at least seven
		// entries.
		for (var i = 0; i < 7; i++)
		{
			int skuid = data.rewards.list[i, 0];
			var sku = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(skuid);
			var item = this._components.loginCalendarItems[i];
			item.Populate(sku, data.ad_reward, i <= data.position, i == data.position);
		}

		// When ad rewards exist and ads are allowed, the bonus button shows the percentage that
		// ItemPackageRecord.ComparePercentage gives for the ad reward against today's package.
		if (data.ad_reward.Count != 0 && AdManager.adsAllowed)
		{
            var skuRecord = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards.list[data.position.Value, 0]);

            var per = ItemPackageRecord.ComparePercentage(skuRecord.package, data.ad_reward);
			this._components.bonusClaimText.text = $"CLAIM +{per}%";
		}
		else
		{
			//We do not have any ads for this reward so remove it
			this._components.bonusButton.SetActive(false);
			// Centres the remaining claim button by zeroing its horizontal anchor offset.
			var rt = this._components.claimButtonRectTransform.anchoredPosition;
			rt.x = 0f;
			this._components.claimButtonRectTransform.anchoredPosition = rt;
		}

		this._populated = true;
	}

	internal bool TryShow()
	{
		// Shown once a day has passed since the last claim, until today's reward is claimed.
		if (!this._allowShow || !this._populated) return false;
		this.Push();
		return true;
	}

	private void OnClaimed(ClaimCalendarRewardResponse claimCalendarRewardResponse)
	{
		 MasterAudio.PlaySoundAndForget("ClaimReward");
		SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
	}

	public void UE_Claim()
	{
		if (this._claimed)return;
		// Both flags are set before the request, so repeated taps do nothing and
		// BonusClaimCallback returns early.
		this._claimed = true;
		this._allowShow = false;
		this.ClaimOnServer(false);

		this._components
			.loginCalendarItems[this._serverPosition - 1]
			.Claimed();

		this._events.onClaimed.Invoke();
		SingleWindow<OutpostMiniGameEndOfWeek>.instance.TryShow();
	}

	public void UE_BonusClaim()
	{
		// The claim with watch_ad true is sent before the ad plays. The item shows the bonus only
		// when the ad-complete callback runs.
		this.ClaimOnServer(true);
		System.Action callback = this.BonusClaimCallback;	
		AdManager.instance.SubscribeOnAdComplete(callback);
		AdManager.instance.ShowDynamicRewardedAd(AdManager.AdKind.daily);
	}

	private void BonusClaimCallback()
	{
		// If the plain claim already happened, this returns at once and the item's bonus rewards
		// are never revealed.
		if (this._claimed) return;
		this._claimed = true;
		this._allowShow = false;

		this._components
			.loginCalendarItems[this._serverPosition - 1]
			.BonusClaimed();

		this._events.onClaimed.Invoke();
		SingleWindow<OutpostMiniGameEndOfWeek>.instance.TryShow();
	}

	public void UE_ShowReward()
	{
		this._components.loginCalendarItems[this._serverPosition - 1].ShowReward();
	}

	[System.Serializable]
	private class Components
	{
		[SerializeField] internal LoginCalendarItem[] loginCalendarItems;
		[SerializeField] internal TextMeshProUGUI     bonusClaimText;
		[SerializeField] internal GameObject          bonusButton;
		[SerializeField] internal RectTransform       claimButtonRectTransform;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField] internal UnityEvent onClaimed;
	}
}
