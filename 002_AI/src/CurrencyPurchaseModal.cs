/*
 * Shows a purchase modal for a single currency by filling one shared scroll content container with
 * several kinds of tiles: a name-change tile, an optional daily reward tile, one tile per currency
 * SKU and, when the player lacks the starter pack, DLC items. Display sets the currency and runs
 * the tile builders in a fixed order. Tiles built on earlier calls are kept in _components and
 * reused rather than created again. Push, Return and OnDisable send analytics events for entering
 * and leaving the shop.
 */
using System.Collections.Generic;
using Firebase.Analytics;
using Daldatec;
using Daldatec.Catalog;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyPurchaseModal : ModalContent
{
	[System.Serializable]
	private class Components
	{
		[SerializeField]
		internal TextMeshProUGUI titleText;

		[SerializeField]
		internal ScrollRect scrollRect;

		[SerializeField]
		internal RectTransform content;

		internal RewardableDisplay rewardableDisplay;

		internal MarketplaceNameChange marketplaceNameChange;

		/// <summary>
		/// Pool of SKU tiles, indexed by position. It grows only when a currency has more SKUs than
		/// ever shown, and extra entries are hidden rather than destroyed.
		/// </summary>
		internal List<PurchasableDisplay> currencyDisplays = new List<PurchasableDisplay>();
	}

	[System.Serializable]
	private class Data
	{
		internal CurrencyData currencyData;

		internal bool open;
	}

	[System.Serializable]
	private class Prefabs
	{
		[SerializeField]
		internal RewardableDisplay rewardableDisplay;

		[SerializeField]
		internal MarketplaceNameChange marketplaceNameChange;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Data _data;

	[SerializeField]
	private Prefabs _prefabs;

	internal MarketplaceNameChange nameChangeDisplay => _components.marketplaceNameChange;

	/// <summary>
	/// Reports the player's level, credits, crystals and rank when the modal object is disabled. It
	/// is skipped when there is no logged-in player or Firebase is turned off.
	/// </summary>
	private void OnDisable()
	{
		if (LoginManager.player != null && !UGen.firebaseDisabled)
		{
			FirebaseAnalytics.LogEvent("SHOP_EXIT", new Parameter("TinkeringLevel", (long)LoginManager.player.level), new Parameter("CreditBalance", (long)LoginManager.player.credits), new Parameter("CrystalsBalance", (long)LoginManager.player.crystals), new Parameter("PlayerRank", (long)LoginManager.player.rank));
		}
	}

	public override void Push(bool hideTopBar = true, bool clearStack = false)
	{
		bool isOpen = base.isOpen;
		base.Push(isOpen, clearStack);
		// Starts the wallet entry timer that Return closes with the WalletExit timed event.
		UGen.GALogCohortEvent("EntryInWallet", true);
		if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons)
		{
			UGen.GALogCohortEvent("MiscEnterCommons", true);
			UGen.GALogEvent("ShopEnterCommons", AnalyticsEventFlags.None);
		}
	}

	public override void Return()
	{
		base.Return();
		UGen.GALogTimedEvent("WalletExit", "EntryInWallet", append: false);
		// Exit events are sent only if a matching enter time is recorded, so Return does not send
		// a Commons exit without a prior Commons entry.
		if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons && UGen.GetEventTime("MiscEnterCommons", true) > 0f)
		{
			UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons", append: false);
		}
		if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons && UGen.GetEventTime("ShopEnterCommons", true) > 0f)
		{
			UGen.GALogTimedEvent("ShopExitCommons", "ShopEnterCommons", append: false);
		}
	}

	public void Display(CurrencyData currency, MarketplaceDLCPurchasable[] marketplaceDLCPurchasables)
	{
		_data.currencyData = currency;
		// The title must be set before the tiles are built. The DLC tiles are placed last so they
		// sit on top of the name-change tile.
		_components.titleText.text = "Buy " + currency.label;
		DisplayNameChange();
		DisplayReward();
		DisplayCurrency(currency);
		if (!AvatarItemManager.PlayerOwnsStarterPack)
		{
			DisplayDlcItems(marketplaceDLCPurchasables);
		}
	}

	private void DisplayDlcItems(MarketplaceDLCPurchasable[] marketplaceDLCPurchasables)
	{
		// A null or empty array adds nothing, and any DLC tiles placed by earlier calls stay as
		// they were.
		if (marketplaceDLCPurchasables == null || marketplaceDLCPurchasables.Length == 0)
		{
			return;
		}
		foreach (MarketplaceDLCPurchasable marketplaceDLCPurchasable in marketplaceDLCPurchasables)
		{
			if (marketplaceDLCPurchasable != null && marketplaceDLCPurchasable.gameObject != null)
			{
				marketplaceDLCPurchasable.transform.SetParent(_components.content);
				marketplaceDLCPurchasable.transform.localScale = Vector3.one;
				// Every item is moved to the front in turn, so the array order is reversed on
				// screen. For example [A, B] ends up as B, A, followed by the tiles that were
				// already there.
				marketplaceDLCPurchasable.transform.SetAsFirstSibling();
				marketplaceDLCPurchasable.gameObject.SetActive(value: true);
			}
		}
	}

	internal void DisplayNameChange()
	{
		// On the first call the tile is created from the prefab. On later calls the existing tile
		// is moved back to the top and refreshed.
		if (_components.marketplaceNameChange != null)
		{
			_components.marketplaceNameChange.transform.SetAsFirstSibling();
			_components.marketplaceNameChange.Refresh();
		}
		else
		{
			_components.marketplaceNameChange = MarketplaceNameChange.Create(_prefabs.marketplaceNameChange, _components.content);
		}
	}

	/// <summary>
	/// The free reward tile is made once, on top, when the store has a reward record; each display refreshes its record.
	/// </summary>
	private void DisplayReward()
	{
		RewardRecord record = SingleMonoBehaviour<MarketplaceController>.instance.dailyRewardRecord;
		// An early return leaves any tile made earlier showing its old record.
		if (record == null || _prefabs.rewardableDisplay == null)
		{
			return;
		}
		if (_components.rewardableDisplay == null)
		{
			_components.rewardableDisplay = RewardableDisplay.Create(_prefabs.rewardableDisplay, _components.content);
		}
		_components.rewardableDisplay.SetRecord(record);
	}

	private void DisplayCurrency(CurrencyData currency)
	{
		List<SkuData> currencySkus = SkuData.GetCurrencySkus(currency);
		int i;
		// Example: with 3 SKUs and 5 pooled tiles, tiles 0 to 2 get new SKUs and tiles 3 and 4 are
		// hidden. With 6 SKUs and 5 tiles, one new tile is created at index 5.
		for (i = 0; i < currencySkus.Count; i++)
		{
			PurchasableDisplay purchasableDisplay;
			if (i >= _components.currencyDisplays.Count)
			{
				purchasableDisplay = PurchasableDisplay.Create(SingleMonoBehaviour<MarketplaceController>.instance.CurrencyPurchaseModalItemPrefab, _components.content);
				_components.currencyDisplays.Add(purchasableDisplay);
			}
			else
			{
				purchasableDisplay = _components.currencyDisplays[i];
			}
			purchasableDisplay.SetPurchasable(currencySkus[i], i);
			purchasableDisplay.gameObject.SetActive(value: true);
		}
		for (; i < _components.currencyDisplays.Count; i++)
		{
			_components.currencyDisplays[i].gameObject.SetActive(value: false);
		}
		// Scrolls back to the left edge so a reused list does not open at the previous position.
		_components.scrollRect.horizontalNormalizedPosition = 0f;
	}
}
