/*
 * Shows or hides a DLC purchase entry depending on whether the player owns that DLC, and runs its
 * purchase through the marketplace controller. Each instance registers itself on Awake so
 * RefreshAll can re-check every entry. A refresh waits until a player is logged in and the
 * controller exists, then looks up the DLC by the platform's key. Purchase callbacks write the DLC
 * id into the controller's shared cachedDLCItem, which counts as owned until a failure or cancel
 * resets it to -1.
 */
using System.Linq;
using Photon.Realtime;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;

public class MarketplaceDLCPurchasable : MonoBehaviour
{
	/// <summary>
	/// Every awoken instance stays listed for RefreshAll until it is destroyed.
	/// </summary>
	private static System.Collections.Generic.List<MarketplaceDLCPurchasable> _awokenObjects = new System.Collections.Generic.List<MarketplaceDLCPurchasable>();

	[SerializeField]
	private string _dlcKey;

	[SerializeField]
	private string _appleDlcKey;

	[SerializeField]
	private DlcPurchaseWindow _window;

	[SerializeField]
	private UnityEvent _onHide;

	[SerializeField]
	private UnityEvent _onShow;

	private bool _owned;

	[SerializeField]
	private bool _refreshOnEnable;

	private TRoutine refreshTRoutine = TRoutine.Null;

	/// <summary>
	/// iOS uses the Apple key; every other platform uses the plain key.
	/// </summary>
	private string platformDlcKey
	{
		get
		{
			if (!BellaRenGlobalConsts.IsIOSPlatform())
			{
				return _dlcKey;
			}
			return _appleDlcKey;
		}
	}

	public bool IsDlcPurchaseWindowOpen
	{
		get
		{
			if (!(_window != null))
			{
				return false;
			}
			return _window.isActiveAndEnabled;
		}
	}

	private bool HasCachedDLCItem(int item)
	{
		return MarketplaceController.cachedDLCItem == item;
	}

	private void Awake()
	{
		_awokenObjects.Add(this);
	}

	private void OnDestroy()
	{
		_awokenObjects.Remove(this);
	}

	private void OnEnable()
	{
		if (_refreshOnEnable)
		{
			Refresh();
		}
	}

	internal static void RefreshAll()
	{
		foreach (MarketplaceDLCPurchasable item in _awokenObjects)
		{
			item.Refresh();
		}
	}

	internal void Refresh()
	{
		// The handle from the previous call is passed to Restart and replaced by the new routine's
		// handle.
		refreshTRoutine = TRoutineEx.Restart(refreshTRoutine, RefreshRoutine());
	}

	private System.Collections.IEnumerator RefreshRoutine()
	{
		// Polls once per frame until both the logged-in player and the controller instance exist.
		while (LoginManager.player == null || UGen.IsNull(SingleMonoBehaviour<MarketplaceController>.instance))
		{
			yield return null;
		}
		DlcRecord dlcByKey = SingleMonoBehaviour<MarketplaceController>.instance.GetDlcByKey(platformDlcKey);
		// An unknown key leaves visibility and both events untouched.
		if (dlcByKey != null)
		{
			// Owned means the id is in dlc_owned or matches the cached purchase, and a null
			// dlc_owned counts as not owned. Example: with cachedDLCItem 7 and DLC id 7, the entry
			// is hidden even though dlc_owned lacks 7.
			_owned = SingleMonoBehaviour<MarketplaceController>.instance.dlc_owned != null && (SingleMonoBehaviour<MarketplaceController>.instance.dlc_owned.Contains(dlcByKey.id) || HasCachedDLCItem(dlcByKey.id));
			base.gameObject.SetActive(!_owned);
			if (_owned)
			{
				_onHide.Invoke();
			}
			else
			{
				_onShow.Invoke();
			}
		}
	}

	public void UE_Click()
	{
		if (_window != null)
		{
			// The window gets TryBuy as its action, so the purchase starts only when the player
			// confirms there.
			_window.SetClickAction(TryBuy);
			_window.Push();
		}
		else
		{
			TryBuy();
		}
	}

	public void UE_ClickTopBar()
	{
		UE_Click();
	}

	public void UE_ClickMarketPlace()
	{
		UE_Click();
	}

	/// <summary>
	/// Only owned entries react. An entry whose DLC matches the cached purchase stays hidden
	/// whatever state is requested.
	/// </summary>
	internal void Show(bool state)
	{
		if (_owned)
		{
			DlcRecord dlcByKey = SingleMonoBehaviour<MarketplaceController>.instance.GetDlcByKey(platformDlcKey);
			if (HasCachedDLCItem(dlcByKey.id))
			{
				base.gameObject.SetActive(value: false);
			}
			else
			{
				base.gameObject.SetActive(state);
			}
		}
	}

	private void TryBuy()
	{
		SkuData skuById = SkuData.GetSkuById(SingleMonoBehaviour<MarketplaceController>.instance.GetDlcByKey(platformDlcKey).sku);
		// Buys a quantity of one and hands over the four callbacks below.
		SingleMonoBehaviour<MarketplaceController>.instance.SubmitPurchaseRequest(skuById, 1, OnTransaction, OnSuccess, OnFail, OnCanceled);
	}

	private void OnTransaction()
	{
		if (_window != null)
		{
			_window.Pop();
		}
		// Caching the id here makes refreshes and Show treat the DLC as owned from this point on.
		MarketplaceController.cachedDLCItem = SingleMonoBehaviour<MarketplaceController>.instance.GetDlcByKey(platformDlcKey).id;
		_onHide.Invoke();
		SingleMonoBehaviour<MarketplaceController>.instance.CloseMarketplaceModals();
	}

	private void OnSuccess()
	{
		MarketplaceController.cachedDLCItem = SingleMonoBehaviour<MarketplaceController>.instance.GetDlcByKey(platformDlcKey).id;
		base.gameObject.SetActive(value: false);
		// Re-checks every registered entry, then requests the player record from the server with
		// RefreshPlayer as its callback.
		RefreshAll();
		u.Server.GetPlayerRecordX(u.Server.RefreshPlayer);
	}

	private void OnFail()
	{
		// Resetting to -1 drops the cached ownership, and the controller's purchasable displays
		// are enabled again.
		MarketplaceController.cachedDLCItem = -1;
		SingleMonoBehaviour<MarketplaceController>.instance?.EnableCurrentActivePurchasableDisplayObjects(true);
	}

	private void OnCanceled()
	{
		// Same reset as OnFail.
		MarketplaceController.cachedDLCItem = -1;
		SingleMonoBehaviour<MarketplaceController>.instance?.EnableCurrentActivePurchasableDisplayObjects(true);
	}
}
