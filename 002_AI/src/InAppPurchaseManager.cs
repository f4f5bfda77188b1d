using UnityEngine;
using UnityEngine.Purchasing;
using static u.Server;
using static MarketplaceController;
using System.Collections;
using System.Collections.Generic;
using EvviNex;
using System.Linq;

public class InAppPurchaseManager : SingleMonoBehaviour<InAppPurchaseManager>, IStoreListener
{
	#region Store Product IDs

	/// <summary>
	/// These ids must match the product ids set up in the Google Play and Apple stores; each is
	/// registered under both.
	/// </summary>
	public static string tier1CrystalKey = "tier_1_crystal";
	public static string tier2CrystalKey = "tier_2_crystal";
	public static string tier3CrystalKey = "tier_3_crystal";
	public static string tier4CrystalKey = "tier_4_crystal";
	public static string tier45CrystalKey = "tier_4.5_crystal";
	public static string tier5CrystalKey = "tier_5_crystal";
	public static string tier6CrystalKey = "tier_6_crystal";
	public static string starterPack1Key = "starter_pack_1";

	#endregion

	public static string[] tierKeys =
	{
		tier1CrystalKey,
		tier2CrystalKey,
		tier3CrystalKey,
		tier4CrystalKey,
		tier45CrystalKey,
		tier5CrystalKey,
		tier6CrystalKey,
		starterPack1Key
	};

	private IStoreController controller;
	private IExtensionProvider extensions;

	private System.Action onComplete;
	
	private System.Action onSuccess;
	private System.Action onFail;
	private System.Action onCanceled;


	#region Unity Lifecylce

	//Unity Engine Methods
	private void Start()
	{
		// A controller already set means purchasing has initialized, so Start never registers
		// products twice.
		if (controller == null)
		{
			Initialize();
		}
	}

	#endregion

	//Initialize
	private void Initialize()
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		//Crystals 
		if (tierKeys.IsGreaterThanZero())
		{
			for (int index = 0; index < tierKeys.Length; index++)
			{
				// All packs are consumables, so they can be bought repeatedly and are not restored
				// as owned items.
				builder.AddProduct(tierKeys[index], ProductType.Consumable,
					new IDs()
					{
						{ tierKeys[index], GooglePlay.Name },
						{ tierKeys[index], AppleAppStore.Name }
					});
			}
		}
		else
		{
			Debug.LogError("InAppPurchaseManager tierKeys is empty!!!");
		}


		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
		// and this class's instance. Expect a response either in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	//Is Initialized
	private bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return controller != null && extensions != null;
	}

	//Interface Methods
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		this.controller = controller;
		this.extensions = extensions;
		StartCoroutine(AssociateProductsWithPurchasables());
	}

	IEnumerator AssociateProductsWithPurchasables()
	{
		// Products are linked only after the marketplace data has loaded, since the lookup below
		// needs it.
		yield return new WaitUntil(() => MarketplaceController.instance.IsInitialized);
		var productNode = SkuData.PurchasableData.Where(x => x.HasDlc)
			.ToDictionary(x => x.ProductKey, x => x);
		foreach (var product in controller.products.set)
		{
			// A store product with no matching purchasable is skipped with a warning and stays
			// unsold in the marketplace.
			if (!productNode.ContainsKey(product.definition.id))
			{
				Debug.LogWarning("Purchasable not found for product key " + product.definition.id);
				continue;
		}
		productNode[product.definition.id].SetProduct(product);

	}
}

	//Initialize Failure
	public void OnInitializeFailed(InitializationFailureReason error) {
	Debug.LogError("Failed to initialize IAP system: " + error);
	}

	//User Initiate Restore Call
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.LogError("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = extensions.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	//Buy ProductID
	public void BuyProductById(string id, System.Action _onComplete = null, System.Action _onSuccess = null, System.Action _onFail = null, System.Action _onCancel = null)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = controller.products.WithID(id);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
				controller.InitiatePurchase(product);

				// Callbacks are stored after the purchase starts; only one set is kept, so a
				// second purchase started before the first finishes replaces the first's
				// callbacks.
				onComplete = _onComplete;
				onSuccess = _onSuccess;
				onFail = _onFail;
				onCanceled = _onCancel;
			}
			// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log("BuyProductById: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
			// retrying initiailization.
			Debug.Log("BuyProductById FAIL. Not initialized.");
		}
	}

	//Process Purchase
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// A consumable product has been purchased by this user.
		Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

		Debug.Log($"Transaction ID: {args.purchasedProduct.transactionID}");


		// Close the payment loader immediately after the purchase
		if (SingleWindow<ModalWindow>.instance.IsOpen)
		{
			SingleWindow<ModalWindow>.instance.PopAll();
		}

		// Each callback is cleared after use so a later purchase cannot fire it again.
		onComplete?.Invoke();
		onComplete = null;

		MarketplaceController.instance.GetMarketplaceRecords(()=>
		{
			// The receipt is posted to the server, which grants the crystals; the player record is
			// then refreshed to show them.
			PostDlcBuy(new IAPGoogleReceipt(args.purchasedProduct.receipt),
				(DlcBuyResponse dlc)=>
				{
					GetPlayerRecordX(RefreshPlayer);

					Debug.Log($"InAppPurchaseManager::ProcessPurchase -- Purchase Successful!");
					onSuccess?.Invoke();
					onSuccess = null;

					// Revenue is logged only when the product has metadata; without it only the
					// purchase without a price is reported.
					if (!UGen.firebaseDisabled)
					{
						var parameters = new List<Firebase.Analytics.Parameter>();
						parameters.Add(new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterTransactionId, args.purchasedProduct.transactionID));
						parameters.Add(new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, args.purchasedProduct.definition.id));
						parameters.Add(new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterQuantity, 1));
						if (args.purchasedProduct.metadata != null)
						{
							parameters.Add(new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (double)args.purchasedProduct.metadata.localizedPrice));
							parameters.Add(new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterCurrency, args.purchasedProduct.metadata.isoCurrencyCode));

							var purchaseInfo = new Dictionary<string, string>
							{
								{ "item", args.purchasedProduct.definition.id },
								{ "price", args.purchasedProduct.metadata.localizedPrice.ToString() }
							};
							RollbarNotifier.InfoMsg("Ecommerce Purchase", purchaseInfo);
						}
						else
						{
							RollbarNotifier.InfoMsg("Ecommerce No price", null);
						}
						Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventEcommercePurchase, parameters.ToArray());
					}
				},
				(em) =>
				{
					Debug.Log($"InAppPurchaseManager::ProcessPurchase -- Purchase Failed! Error Map: {em}");
					onFail?.Invoke();
					onFail = null;
				});
		});

		// Complete is returned immediately, so the store finishes the transaction whether or not
		// the server post succeeds.
		return PurchaseProcessingResult.Complete;

	}

	//Purchase Failure
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		CatalogItemDisplay.SetPurchaseState(false);
		// Only a user cancel runs the cancel callback; other failures leave the stored callbacks
		// in place.
		if(failureReason.IsEqualToOneOfThese(PurchaseFailureReason.UserCancelled))
		{
			onCanceled?.Invoke();
			onCanceled = null;
		}
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.LogError(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
