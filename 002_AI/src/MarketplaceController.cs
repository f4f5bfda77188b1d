/*
 * Loads marketplace data from the server once the player is logged in and the scene is loaded, and
 * keeps the SKU, DLC, reward and special records it returns. It also sends each purchase intent to
 * either the currency purchase modal or the purchase confirm modal, depending on the player's
 * balance. Purchases go either to the server as a virtual-currency SKU buy or to the in-app
 * purchase manager when the SKU has a DLC. After a server buy, the player record is fetched again,
 * catalog and palette views refresh, and the one stored completion callback runs. Awake builds the
 * currency display map and the reused modal instances before Start begins fetching, so
 * registrations and modal calls depend on that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using EvviNex;
using Firebase.Analytics;
using UnityEngine.SceneManagement;

public class MarketplaceController : SingleMonoBehaviour<MarketplaceController>
{
    /// <summary>
    /// Set true only after GetMarketplaceItems has yielded in GetRecords or WaitForRecords; both
    /// routines may set it.
    /// </summary>
    public bool IsInitialized = false;

    /// <summary>
    /// When true, HandleMarketplaceItemsResponse passes the first reward record to SetCreditReward.
    /// </summary>
    [SerializeField] private bool _showDailyReward;
    [SerializeField] internal MarketplaceItemData marketplaceItemData;

    /// <summary>
    /// Each of these arrays is replaced as a whole by every marketplace response. skuRecords stays
    /// null until the first response arrives, so GetSkuById and GetSkuByGizmoId need records to be
    /// loaded first.
    /// </summary>
    internal DlcRecord[] dlcRecords;
    internal SkuRecord[] skuRecords;
    internal RewardRecord[] rewardRecords;
    /// <summary>
    /// Unlike the other record arrays, this one is replaced only when the response carries a
    /// non-null special array; otherwise the previous value is kept.
    /// </summary>
    internal MarketplaceItemsResponse.SpecialRecord[] specialRecords;

    public int[] dlc_owned;

    private WearablesRecord m_ownedWearables;

    /// <summary>
    /// Set by OpenPurchaseConfirmModal and read by OpenPreviousModal to reopen the last confirm
    /// modal.
    /// </summary>
    private SkuData cachedSku;
    /// <summary>
    /// A single slot: each modal-opening method that takes a callback overwrites it.
    /// PurchaseResponsePlayerRecordRefresh invokes it once and then clears it.
    /// </summary>
    private Action onPurchaseComplete;

    [SerializeField] private CurrencyPurchaseModal m_currencyPurchaseModalPrefab;
    [SerializeField] private RoleplaySetCompletionModal roleplaySetCompletionModalPrefab;
    [SerializeField] private MultiPurchaseSuccessModal multiPurchaseSuccessModalPrefab;
    [SerializeField] private PurchasableDisplay m_currencyPurchaseModalItemPrefab;
    [SerializeField] private PurchaseConfirmModal m_purchaseConfirmModalPrefab;
    [SerializeField] private PurchasableDisplay m_purchaseConfirmModalItemPrefab;
    [SerializeField] internal MarketplaceDLCPurchasable[] dlcPurchasables;
    [SerializeField] private Canvas m_persistentCanvas;

    public PurchasableDisplay CurrencyPurchaseModalItemPrefab => m_currencyPurchaseModalItemPrefab;

    public PurchasableDisplay PurchaseConfirmModalItemPrefab => m_purchaseConfirmModalItemPrefab;

    public bool IsAnyDlcPurchaseWindowOpen => GetIsAnyDlcPurchaseWindowOpen();

    /// <summary>
    /// True only when at least one DLC purchasable reports that its purchase window is open.
    /// </summary>
    private bool GetIsAnyDlcPurchaseWindowOpen()
    {
        return dlcPurchasables.IsGreaterThanZero() && Array.Exists(dlcPurchasables, i => i.IsDlcPurchaseWindowOpen);
    }

    /// <summary>
    /// These three are cached in static fields, so the loaded assets are shared across scenes.
    /// Unity's overloaded null check reloads an asset from Resources if it has been unloaded.
    /// </summary>
    private static CurrencyData m_dollars;
    private static CurrencyData m_credits;
    private static CurrencyData m_crystals;
    public static CurrencyData Dollars => m_dollars != null ? m_dollars : (m_dollars = Resources.Load<CurrencyData>("Data/Currency/Dollars"));
    public static CurrencyData Credits => m_credits != null ? m_credits : (m_credits = Resources.Load<CurrencyData>("Data/Currency/Credits"));
    public static CurrencyData Crystals => m_crystals != null ? m_crystals : (m_crystals = Resources.Load<CurrencyData>("Data/Currency/Crystals"));
    internal MultiPurchaseSuccessModal multiPurchaseSuccessModal;
    internal RoleplaySetCompletionModal roleplaySetModal;
    internal CurrencyPurchaseModal currencyPurchaseModal;
    private PurchaseConfirmModal purchaseConfirmModal;
    /// <summary>
    /// Keyed by currency key and built in Awake with entries for Credits and Crystals only. It
    /// holds every wallet display that SetCredits and SetCrystals update.
    /// </summary>
    private Dictionary<string, List<WalletItemDisplay>> m_currencyToDisplays;
    [SerializeField] private Generic.TimedAction _claimRewardTimedAction;

    /// <summary>
    /// Holds the last record passed to SetCreditReward.
    /// </summary>
    internal RewardRecord dailyRewardRecord;

    public PurchasableDisplay CurrentActivePurchasableDisplay => GetCurrentActivePurchasableDisplay();

    /// <summary>
    /// Returns the first PurchasableDisplay under the shared ModalWindow, or null when no
    /// ModalWindow instance exists.
    /// </summary>
    private PurchasableDisplay GetCurrentActivePurchasableDisplay()
    {
        return SingleWindow<ModalWindow>.instance?.transform.GetComponentInChildren<PurchasableDisplay>();
    }

    public void EnableCurrentActivePurchasableDisplayObjects(bool enabled)
    {
        CurrentActivePurchasableDisplay?.EnablePurchaseObjectsDuringPurchase(enabled);
    }

    /// <summary>
    /// Each of the four open-state properties requires both the modal and the shared ModalWindow to
    /// be active. A modal left active under a hidden window therefore counts as closed.
    /// </summary>
    public bool IsCurrencyModalOpen
    {
        get
        {
            return currencyPurchaseModal != null &&
                   currencyPurchaseModal.gameObject.activeInHierarchy &&
                   SingleWindow<ModalWindow>.instance != null &&
                   SingleWindow<ModalWindow>.instance.gameObject.activeSelf;
        }
    }

    public bool IsPurchaseConfirmModalOpen
    {
        get
        {
            return purchaseConfirmModal != null &&
                   purchaseConfirmModal.gameObject.activeInHierarchy &&
                   SingleWindow<ModalWindow>.instance != null &&
                   SingleWindow<ModalWindow>.instance.gameObject.activeSelf;
        }
    }

    public bool IsRoleplaySetModal
    {
        get
        {
            return roleplaySetModal != null &&
                   roleplaySetModal.gameObject.activeInHierarchy &&
                   SingleWindow<ModalWindow>.instance != null &&
                   SingleWindow<ModalWindow>.instance.gameObject.activeSelf;
        }
    }

    public bool IsMultiPurchaseSuccessModal
    {
        get
        {
            return multiPurchaseSuccessModal != null &&
                   multiPurchaseSuccessModal.gameObject.activeInHierarchy &&
                   SingleWindow<ModalWindow>.instance != null &&
                   SingleWindow<ModalWindow>.instance.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// The display map must exist before any Register call, and the modal instances must exist
    /// before any Open or Close method runs; Awake builds both before Start begins fetching.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        IsInitialized = false;
        PopulateCurrencyDisplays();
        InstantiatePrefabs();
    }

    /// <summary>
    /// Fetches records only after login, scene load and the player record are all ready.
    /// </summary>
    private void Start()
    {
        StartCoroutine(GetRecords());
    }

    private void PopulateCurrencyDisplays()
    {
        m_currencyToDisplays = new Dictionary<string, List<WalletItemDisplay>>
        {
            {Credits.key, new List<WalletItemDisplay>()},
            {Crystals.key, new List<WalletItemDisplay>()}
        };
    }

    /// <summary>
    /// Each modal is created once as a child of this controller and deactivated at once. The same
    /// instance is reused for every later opening.
    /// </summary>
    private void InstantiatePrefabs()
    {

        GameObject go;
        go = Instantiate(m_currencyPurchaseModalPrefab.gameObject, transform, false);
        currencyPurchaseModal = go.GetComponent<CurrencyPurchaseModal>();
        go.SetActive(false);
        currencyPurchaseModal.DisplayNameChange();

        go = Instantiate(m_purchaseConfirmModalPrefab.gameObject, transform, false);
        purchaseConfirmModal = go.GetComponent<PurchaseConfirmModal>();
        go.SetActive(false);

        go = Instantiate(roleplaySetCompletionModalPrefab.gameObject, transform, false);
        roleplaySetModal = go.GetComponent<RoleplaySetCompletionModal>();
        go.SetActive(false);

        go = Instantiate(multiPurchaseSuccessModalPrefab.gameObject, transform, false);
        multiPurchaseSuccessModal = go.GetComponent<MultiPurchaseSuccessModal>();
        go.SetActive(false);
    }

    /// <summary>
    /// Register UI Elements that display some kind of item prices
    /// </summary>
    public void Register(WalletItemDisplay display)
    {
        // Displays without a currency are ignored.
        if (display.currency == null) return;

        // The currency key must be the Credits or Crystals key. Any other key throws
        // KeyNotFoundException, because the map has only those two entries.
        m_currencyToDisplays[display.currency.key].Add(display);

        // Seeds the new display with the current balance, so it is correct before the next
        // SetCredits or SetCrystals call.
        if (LoginManager.player != null)
        {
            if (display.currency.key == Credits.key)
            {
                display.SetValue(LoginManager.player.credits);
            }
            else if (display.currency.key == Crystals.key)
            {
                display.SetValue(LoginManager.player.crystals);
            }
        }
    }

    private void HandleMarketplaceItemsResponse(MarketplaceItemsResponse response)
    {
        //React upon marketplace item request
        if (response.skus != null)
        {
            // Keeps the static SkuData registry in step with the server: new ids create an entry,
            // and known ids update the existing SkuData object in place.
            foreach (var sku in response.skus)
            {
                if (!SkuData.IdToSku.ContainsKey(sku.id))
                {
                    SkuData.Create(sku);
                }
                else
                {
                    SkuData.GetSkuById(sku.id)?.SetRecord(sku);
                }
            }
        }

        if (response.dlcs != null)
        {
            // Each DLC attaches to the SkuData whose id matches its sku field. DLCs naming an
            // unknown SKU are skipped by the null-conditional.
            foreach (var dlc in response.dlcs)
            {
                SkuData.GetSkuById(dlc.sku)?.SetDlc(dlc);
            }
        }

        skuRecords = response.skus;
        dlcRecords = response.dlcs;
        rewardRecords = response.rewards;
        // The store's free credit reward (the first record) feeds the currency modal's reward tile.
        if (_showDailyReward && rewardRecords.IsGreaterThanZero())
        {
            SetCreditReward(rewardRecords[0]);
        }

        if (SingleMonoBehaviour<UserAcquisitionManager>.instance)
        {
            SingleMonoBehaviour<UserAcquisitionManager>.instance.SyncWithServer();
        }

        if (response.special != null)
        {
            specialRecords = response.special;
        }

        // These dependent refreshes run last, once SkuData and the record arrays hold the new
        // response.
        MarketplaceDLCPurchasable.RefreshAll();
        InventoryManager.InitializeGadgetsOnStartup();
        HUDBehaviour<HUDFindersFalls>.instance.SyncWithServer();
        SingleWindow<LoginCalendarWheel>.instance.SyncWithServer();
    }

    /// <summary>
    /// Gathers trait SKUs and logs every SKU whose first trait is shared with another SKU id. For
    /// example, if ids 5 and 9 share a first trait, both are logged once: the check on dupeSkus
    /// skips id 9 when the loop reaches it. Every trait SKU needs at least one entry in
    /// package.traits.
    /// </summary>
    private void DebugPrintAvatarSkuDupes()
    {
        var avatarSkus = new List<SkuRecord>();
        for (int a = 0; a < skuRecords.Length; a++)
        {
            if (skuRecords[a].IsTraitItem)
            {
                avatarSkus.Add(skuRecords[a]);
            }
        }

        var dupeSkus = new List<SkuRecord>();
        for (var s = 0; s < avatarSkus.Count; s++)
        {
            var sku = avatarSkus[s];
            if (dupeSkus.Any(x => x.package.traits[0].Equals(sku.package.traits[0])))
            {
                continue;
            }

            var hasDupes = avatarSkus.Any(x => x.id != sku.id && x.package.traits[0].Equals(sku.package.traits[0]));
            if (hasDupes)
            {
                var allSkRecords = avatarSkus.Where(x => x.package.traits[0].Equals(sku.package.traits[0]));
                foreach (var dupeSku in allSkRecords)
                {
                    dupeSkus.Add(dupeSku);
                }
            }
        }

        for (int i = 0; i < dupeSkus.Count; i++)
        {
            var record = dupeSkus[i];
            Debug.LogError($"SKU <{record.id}> -- friendly id: {record.package.traits[0]}, -- price: {record.BasePrice}");
        }
    }

    /// <summary>
    /// Runs onFinish after records load. It waits only for login and scene load, not for
    /// playerIsLoaded as GetRecords does.
    /// </summary>
    public void GetMarketplaceRecords(Action onFinish)
    {
        StartCoroutine(WaitForRecords(onFinish));
    }

    private System.Collections.IEnumerator WaitForRecords(Action onFinish)
    {
        yield return new WaitUntil(() => LoginManager.isLoggedInAndIsSceneLoaded);
        yield return u.Server.GetMarketplaceItems(HandleMarketplaceItemsResponse);
        IsInitialized = true;
        onFinish?.Invoke();
    }

    System.Collections.IEnumerator GetRecords()
    {
        yield return new WaitUntil(() => LoginManager.isLoggedInAndIsSceneLoaded && LoginManager.playerIsLoaded);
        yield return u.Server.GetMarketplaceItems(HandleMarketplaceItemsResponse);
        IsInitialized = true;
    }

    /// <summary>
    /// Returns false until SetOwnedWearables has supplied a record.
    /// </summary>
    public bool IsVariantOwned(int id)
    {
        return m_ownedWearables != null && m_ownedWearables.ContainsVariant(id);
    }

    public bool IsVariantOwned(string friendlyId)
    {
        // Admins own admin-flagged variants without holding them in the wearables record.
        if (LoginManager.isAdmin && Daldatec.Catalog.AvatarItemManager.IsVariantAdmin(friendlyId))
        {
            return true;
        }
        return m_ownedWearables != null && m_ownedWearables.ContainsVariant(friendlyId);
    }

    public void SetOwnedWearables(WearablesRecord wearables)
    {
        m_ownedWearables = wearables;
    }

    public void SetOwnedEmojis(string[] emojis)
    {
        _ownedEmojis.emojis = emojis;
    }
    public void SetOwnedEmotes(string[] emotes)
    {
        _ownedEmojis.emotes = emotes;
    }

    /// <summary>
    /// Returns emojis followed by emotes; null or empty arrays are skipped, so the result is an
    /// empty array when neither has been set.
    /// </summary>
    public string[] GetOwnedEmojisAndEmotes()
    {
        List<string> emojisAndEmotes = new List<string>();
        if (_ownedEmojis.emojis != null && _ownedEmojis.emojis.Length > 0)
        {
            emojisAndEmotes.AddRange(_ownedEmojis.emojis);
        }
        if (_ownedEmojis.emotes != null && _ownedEmojis.emotes.Length > 0)
        {
            emojisAndEmotes.AddRange(_ownedEmojis.emotes);
        }

        return emojisAndEmotes.ToArray();
    }

    /// <summary>
    /// Initialised at declaration, so SetOwnedEmojis and SetOwnedEmotes can run before any other
    /// setup.
    /// </summary>
    private EmojiRecord _ownedEmojis = new EmojiRecord();

    public void SetTokens(int value)
    {
    }

    /// <summary>
    /// Only pushes the value to the registered displays; the player record is not changed.
    /// </summary>
    public void SetCredits(int value)
    {
        foreach (var display in m_currencyToDisplays[Credits.key])
        {
            display.SetValue(value);
        }
    }

    public void SetCrystals(int value)
    {
        foreach (var display in m_currencyToDisplays[Crystals.key])
        {
            display.SetValue(value);
        }
    }

    public void SetTokens(TokenCounts tokenCounts)
    {
        TokenRecord.CanClaimTreasureToken();
    }

    public void OpenPreviousModal()
    {
        // With no cached SKU, every modal on the shared window is closed.
        if (cachedSku == null)
        {
            SingleMonoBehaviour<MarketplaceController>.instance.CloseMarketplaceModals();
        }
        else
        {
            // cachedSku is cleared after this call because OpenPurchaseConfirmModal caches the SKU
            // again; clearing it first would be undone.
            OpenPurchaseConfirmModal(cachedSku);
            cachedSku = null;
        }
    }

    public void OpenCrystalsPurchase()
    {
        OpenCurrencyPurchaseModal(Crystals);
    }

    public void OpenCurrencyPurchase()
    {
        OpenCurrencyPurchaseModal(Credits);
    }

    /// <summary>
    /// Display refreshes the modal's content every time. A closed modal is pushed; an open one is
    /// switched off and on so its OnDisable and OnEnable run again, but only while no purchase
    /// confirm modal is active.
    /// </summary>
    public void OpenCurrencyPurchaseModal(CurrencyData currency)
    {
        currencyPurchaseModal.Display(currency, dlcPurchasables);

        if (currencyPurchaseModal.isOpen == false)
        {
            currencyPurchaseModal.Push();
        }
        else if (PurchaseConfirmModal.active == false)
        {
            currencyPurchaseModal.gameObject.SetActive(false);
            currencyPurchaseModal.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs the callback only when the balance covers the value. For example, credits of 300 with a
    /// value of 500 opens the credit purchase modal instead, while credits of 500 with a value of
    /// 500 invokes the callback.
    /// </summary>
    public void OpenCurrencyPurchaseModal(bool isCredits, int currencyValue, Action purchaseAllowedEvent)
    {
        if (isCredits)
        {
            if (currencyValue > LoginManager.player.credits)
            {
                OpenCurrencyPurchase();
                return;
            }
            purchaseAllowedEvent?.Invoke();
        }
        else if(isCredits == false)
        {
            if (currencyValue > LoginManager.player.crystals)
            {
                OpenCrystalsPurchase();
                return;
            }

            purchaseAllowedEvent?.Invoke();
        }
    }

    /// <summary>
    /// Caches the SKU for OpenPreviousModal and replaces any stored completion callback.
    /// </summary>
    public void OpenPurchaseConfirmModal(SkuData sku, int index = 0, Action onComplete = null)
    {
        this.cachedSku = sku;
        onPurchaseComplete = onComplete;
        purchaseConfirmModal.SetPurchasable(sku, index);
        purchaseConfirmModal.Push(false);
    }

    /// <summary>
    /// cachedSku is left unchanged here, so OpenPreviousModal afterwards reopens the last SKU
    /// confirm modal or closes everything.
    /// </summary>
    public void OpenBlockCompletionModal(VoxelMetadata meta, SkuData sku, Action onComplete = null)
    {
        onPurchaseComplete = onComplete;
        purchaseConfirmModal.SetForBlockCompletion(meta, sku);
        purchaseConfirmModal.Push(false);
    }

    public void OpenRoleplaySetModal(TraitGroupRecord traitGroup, Action onComplete = null)
    {
        onPurchaseComplete = onComplete;
        roleplaySetModal.SetTraitGroup(traitGroup);
        roleplaySetModal.Push(false);
    }

    /// <summary>
    /// Pushes the modal with true, while the other modals are pushed with false.
    /// </summary>
    public void OpenMultipurchaseSuccessModal(SkuMultiBuyResponse response, Action onComplete = null)
    {
        multiPurchaseSuccessModal.SetMultiPurchaseResponse(response);
        multiPurchaseSuccessModal.Push(true);
    }

    public void SetPositionZOffsetForPurchaseConfirmModal(float offset)
    {
        // The null-conditional skips this when the confirm modal instance is missing.
        purchaseConfirmModal?.SetLocalPositionZ(offset);
    }

    public void CloseCurrencyPurchase()
    {
        currencyPurchaseModal.Pop();
    }

    public void CloseRoleplaySetModal()
    {
        roleplaySetModal.Pop();
    }

    /// <summary>
    /// Pops every modal on the shared window, not only marketplace ones.
    /// </summary>
    public void CloseMarketplaceModals()
    {
        SingleWindow<ModalWindow>.instance.PopAll();
    }

    /// <summary>This method checks if we can purchase that sku and then opens purchase confirm modal<br/>
    /// if we can't then it opens the appropriate currency purchase menu</summary>
    /// <param name="sku"></param>
    /// <param name="index"></param>
    /// <summary>Where a purchase was started, passed as the price index (the default price).</summary>
    public static class PurchaseIntentMethod { public const int BuildPaletteGroup = 0; }

    /// <summary>
    /// Compares BasePrice with the matching balance, whatever the index. A price equal to the
    /// balance proceeds to confirmation, and a currency other than credits or crystals always goes
    /// straight to the confirm modal.
    /// </summary>
    public void ExpressPurchaseIntent(SkuData sku, int index = 0)
    {
        if (sku.Currency.key == Credits.key && sku.BasePrice > LoginManager.player.credits)
        {
            OpenCurrencyPurchaseModal(Credits);
        }
        else if (sku.Currency.key == Crystals.key && sku.BasePrice > LoginManager.player.crystals)
        {
            OpenCurrencyPurchaseModal(Crystals);
        }
        else
        {
            OpenPurchaseConfirmModal(sku, index);
        }
    }

    /// <summary>
    /// Same checks as ExpressPurchaseIntent; onComplete reaches the confirm modal only when the
    /// balance suffices.
    /// </summary>
    public void ExpressPurchaseIntentWithCallback(SkuData sku, int index = 0, Action onComplete = null)
    {
        if (sku.Currency.key == Credits.key && sku.BasePrice > LoginManager.player.credits)
        {
            OpenCurrencyPurchaseModal(Credits);
        }
        else if (sku.Currency.key == Crystals.key && sku.BasePrice > LoginManager.player.crystals)
        {
            OpenCurrencyPurchaseModal(Crystals);
        }
        else
        {
            OpenPurchaseConfirmModal(sku, index, onComplete);
        }
    }

    /// <summary>
    /// Opens the confirm modal without any balance check.
    /// </summary>
    public void ExpressPurchaseIntentNoCheck(SkuData sku, int index = 0)
    {
        OpenPurchaseConfirmModal(sku, index);
    }

    public void PurchaseIntentWithCallback(SkuData sku, int index = 0, Action onComplete = null)
    {
        OpenPurchaseConfirmModal(sku, index, onComplete);
    }

    /// <summary>
    /// Runs the server SKU buy as a coroutine on this controller.
    /// </summary>
    public void SubmitSkuPurchaseRequest(SkuData skuData, int count = 1, System.Action onComplete = null)
    {
        StartCoroutine(SubmitSkuPurchaseRequestRoutine(skuData, count, onComplete));
    }

    /// <summary>
    /// Sends one set-completion buy for all the listed SKUs; onComplete receives the multi-buy
    /// response.
    /// </summary>
    public void RoleplaySetCompletionRoutineRequest(string groupId, List<SkuData> skuDataList, System.Action<SkuMultiBuyResponse> onComplete = null)
    {
        StartCoroutine(RoleplaySetCompletionRoutine(groupId, skuDataList, onComplete));
    }

    /// <summary>
    /// Routes a gizmo block unlock through the block completion form of the confirm modal.
    /// </summary>
    public void UnlockGizmoBlockRequest(VoxelMetadata voxelData, SkuData sku, Action onComplete = null)
    {
        OpenBlockCompletionModal(voxelData, sku, onComplete);
    }

    /// <summary>
    /// Submit purchase request for SKU of COIN currency or the Item through DLC
    /// </summary>
    /// <param name="skuData"></param>
    /// <param name="count"></param>
    /// <param name="onComplete"></param>
    /// <param name="onSuccess"></param>
    /// <param name="onFail"></param>
    /// <param name="onCanceled"></param>
    public void SubmitPurchaseRequest(
        SkuData skuData,
        int count = 1,
        Action onComplete = null,
        Action onSuccess = null,
        Action onFail = null,
        Action onCanceled = null)

    {
        // Clamps the count to at least 1, so 0 or -3 both become 1.
        count = Mathf.Max(1, count);

        // SKUs without a DLC are bought with virtual currency on the server; SKUs with a DLC go to
        // the in-app purchase manager by product key.
        if (skuData.HasDlc == false)
        {
            SubmitSkuPurchaseRequest(skuData, count, onComplete);
        }
        else
        {
            SubmitDlcPurchaseRequest(skuData, onComplete, onSuccess, onFail, onCanceled);
        }
    }

    System.Collections.IEnumerator SubmitSkuPurchaseRequestRoutine(SkuData skuData, int count = 1, System.Action onComplete = null)
    {
        // HandleSkuBuyResponse receives the buy response. onComplete runs only after this call has
        // yielded, and before statistics and analytics are recorded.
        yield return u.Server.PostSkuBuy(skuData.Id, skuData.PriceId, count, HandleSkuBuyResponse);
        onComplete?.Invoke();

        // Only the exact key "credit" counts toward credits spent; every other currency key adds
        // to crystals spent.
        if(skuData.Currency.key == "credit")
            SingleMonoBehaviour<StatisticsManager>.instance.creditsSpentOnAvatar += skuData.BasePrice;
        else
            SingleMonoBehaviour<StatisticsManager>.instance.crystalsSpentOnAvatar += skuData.BasePrice;

        if (skuData.IsBlockItem)
        {
            if (skuData.IsGizmoBlockItem)
            {
                UGen.GALogEvent("GizmoBlockPurchased");
            }
            UGen.GALogEvent("BlockPurchased");
        }

        if (skuData.IsTraitItem)
        {
            UGen.GALogEvent("AvatarPurchased");
        }

        if (skuData.IsGadgetItem)
        {
            UGen.GALogEvent("GadgetPurchased");
        }

        // The spend event is sent only while Firebase is enabled, with the SKU label, the currency
        // label and BasePrice as its value.
        if (UGen.firebaseDisabled == false)
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent(
                Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
                new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, skuData.Label),
                new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterCurrency, skuData.Currency.label),
                new Firebase.Analytics.Parameter("value", skuData.BasePrice)
            );
        }
    }

    System.Collections.IEnumerator RoleplaySetCompletionRoutine(string groupId, List<SkuData> skuDataList, System.Action<SkuMultiBuyResponse> onComplete = null)
    {
        // The lambda forwards onComplete so that HandleSkuMultiBuyResponse can pass it the
        // response.
        yield return u.Server.PostCompleteRoleplaySetBuy(groupId, skuDataList, (response) =>
        {
            HandleSkuMultiBuyResponse(response, onComplete);
        });
    }

    /// <summary>
    /// Requests a fresh player record; its callback, PurchaseResponsePlayerRecordRefresh, updates
    /// the views and fires the stored completion callback. It then logs each purchased yield.
    /// </summary>
    public void HandleSkuBuyResponse(SkuBuyResponse response)
    {
        UGen.GALogEvent("spend_virtual_currency");
        u.Server.GetPlayerRecord(PurchaseResponsePlayerRecordRefresh);

        for (int i = 0; i < response.purchased.Length; i++)
        {
            var purchaseYieldRecord = response.purchased[i];
            Debug.Log($"Purchase success; purchases:\nkind: {purchaseYieldRecord.Kind}\nid: {purchaseYieldRecord.Id}\nqty: {purchaseYieldRecord.Qty}");
        }
    }

    /// <summary>
    /// Same refresh path as a single buy; onComplete receives the response after the yields are
    /// logged.
    /// </summary>
    public void HandleSkuMultiBuyResponse(SkuMultiBuyResponse response, System.Action<SkuMultiBuyResponse> onComplete = null)
    {
        UGen.GALogEvent("spend_virtual_currency");
        u.Server.GetPlayerRecord(PurchaseResponsePlayerRecordRefresh);

        for (int i = 0; i < response.yields.Length; i++)
        {
            var purchaseYieldRecord = response.yields[i];
            Debug.Log($"Multi Purchase success; purchase[{i}]:\nkind: {purchaseYieldRecord.Kind}\nid: {purchaseYieldRecord.Id}\nqty: {purchaseYieldRecord.Qty}");
        }

        onComplete?.Invoke(response);
    }

    /// <summary>
    /// Applies the fresh player record, refreshes the block catalog and resets the purchase state.
    /// It refreshes the avatar and build palette views only while those screens are active.
    /// </summary>
    public void PurchaseResponsePlayerRecordRefresh(Daldatec.HTTPResponse data)
    {
        u.Server.RefreshPlayer(data);

        Daldatec.Catalog.Voxels.RefreshPlayerBlocks();
        CatalogItemDisplay.SetPurchaseState(false);

        if (AvatarCustomizationController.isActive)
        {
            SalonController.instance?.RefreshCatalogDisplay();
            SingleMonoBehaviour<RoleplaySetListView>.instance?.RefreshSetProgress();
        }

        if (BuildPaletteController.isActive)
        {
            SingleMonoBehaviour<BuildPaletteController>.instance.RefreshGroups();
            SingleMonoBehaviour<BuildPaletteController>.instance.UpdateTabState();
        }

        // Clearing the callback after invoking it keeps it from firing again for a later purchase.
        onPurchaseComplete?.Invoke();
        onPurchaseComplete = null;
    }


    /// <summary>
    /// requests sku buy using DLC resource type, uses IAP to broker purchase
    /// </summary>
    /// <param name="skuData"></param>
    private void SubmitDlcPurchaseRequest(
        SkuData skuData,
        Action onComplete,
        Action onSuccess = null,
        Action onFail = null,
        Action onCanceled = null)
    {
        // Passes all four outcome callbacks straight to the in-app purchase manager.
        SingleMonoBehaviour<InAppPurchaseManager>.instance.BuyProductById(
            skuData.ProductKey,
            onComplete,
            onSuccess,
            onFail,
            onCanceled
        );
    }

    /// <summary>
    /// Timer callback that shows the claim beacon once the reward delay has passed.
    /// </summary>
    private void ClaimRewardTimerUp()
    {
        ShowClaimRewardNotificationBeacon(true);
    }

    /// <summary>
    /// Shows the beacon when the reward is available now. Otherwise it starts the timed action with
    /// available_delay and registers ClaimRewardTimerUp as its callback.
    /// </summary>
    public void SetCreditReward(RewardRecord record)
    {
        dailyRewardRecord = record;
        bool canClaim = record.available;

        ShowClaimRewardNotificationBeacon(canClaim);

        if (!canClaim)
        {
            _claimRewardTimedAction.SetDuration(record.available_delay);
            _claimRewardTimedAction.AddCallBack(ClaimRewardTimerUp);
        }
    }

    public void ShowClaimRewardNotificationBeacon(bool state)
    {
    }


    /// <summary>
    /// Array.Find returns null when no SKU has the id, and the miss is logged as an error.
    /// </summary>
    public SkuRecord GetSkuById(int id)
    {
        var r = Array.Find(skuRecords, (s) => s.id == id);
        if (r == null)
        {
            Debug.LogError($"Failed To Find Sku : {id}");
            return null;
        }
        return r;
    }

    /// <summary>
    /// Linear scan that returns the first gizmo SKU whose first package gizmo equals the id, or
    /// null when none matches.
    /// </summary>
    public SkuRecord GetSkuByGizmoId(int id)
    {
        for (int i = 0; i < skuRecords.Length; i++)
        {
            var r = skuRecords[i];
            if (r.IsGizmoItem && r.package.gizmos[0] == id) return r;
        }
        return null;
    }

    /// <summary>
    /// Returns null while DLC records are not loaded or when no key matches.
    /// </summary>
    public DlcRecord GetDlcByKey(string key)
    {
        if (dlcRecords == null) return null;
        return Array.Find(dlcRecords, (s) => s.key == key);
    }

    /// <summary>
    /// Fetches the player record again, then refreshes player blocks and the vending machine menu.
    /// </summary>
    internal void RefreshAfterClaim ()
    {
        u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
        Daldatec.Catalog.Voxels.RefreshPlayerBlocks();
        SingleWindow<VendingMachineMenu>.instance.Refresh();
    }

    /// <summary>
    /// Static, so it is shared across instances and kept across scene loads; it starts at -1.
    /// </summary>
    public static int cachedDLCItem = -1;
}
