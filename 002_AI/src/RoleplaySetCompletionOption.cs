using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoleplaySetCompletionOption : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup itemCanvasGroup;
    [SerializeField]
    private CanvasGroup priceCanvasGroup;
    [SerializeField]
    private Image thumbnailBG;
    [SerializeField]
    private Color thumbnailActiveColor = Color.white;
    [SerializeField]
    private Color thumbnailInactiveColor = Color.black;
    [SerializeField]
    private Image itemThumbnail;
    [SerializeField]
    private Image currencyIcon;
    [SerializeField]
    private TextMeshProUGUI itemPrice;
    [SerializeField]
    private GameObject purchasedOverlay;
    [SerializeField]
    private GameObject crossOutOverlay;
    [SerializeField]
    private GameObject thumbnailActiveFrame;

    private CatalogItemData? itemData;
    /// <summary>
    /// Holds -1 until Init runs and for items without sku data.
    /// </summary>
    private int priceId = -1;
    private RoleplaySetCompletionModal roleplaySetCompletionModal;
    /// <summary>
    /// Fetched with GetComponent on every access, so the prefab must carry a Toggle on the same
    /// object.
    /// </summary>
    public Toggle Toggle => GetComponent<Toggle>();

    /// <summary>
    /// False for an option with no item data, so such an option can only complete a row by being
    /// toggled on.
    /// </summary>
    public bool IsOwned {
        get {
            if (isItem) {
                return itemData.Value.IsOwned;
            }
            return false;
        }
    }

    /// <summary>
    /// Null when there is no item data; callers use ?. or a null check before reading it.
    /// </summary>
    private SkuData skuData
    {
        get {
            if (!isItem) {
                return null;
            }
            return itemData.Value.skuData;
        }
    }
    private bool isItem => itemData.HasValue && itemData.HasValue;
    public CatalogItemData? ItemData => itemData;

    /// <summary>
    /// The modal is still asked to recompute after the error is logged for missing data.
    /// </summary>
    public void UE_SetToggle(bool isSelected)
    {
        if (isItem) {
            thumbnailBG.color = isSelected ? thumbnailActiveColor : thumbnailInactiveColor;
        }
        else
            Debug.LogError("No valid data found for Catalog Item Display (name: " + name + " )");

        roleplaySetCompletionModal.RefreshSetCompletion();
    }

    /// <summary>
    /// Disabling the Toggle blocks further changes but leaves its isOn state as it was.
    /// </summary>
    public void SetPurchased()
    {
        CanvasHider.SetAlpha(itemCanvasGroup, 0.25f);// Looks better with icon at 25% and separation from darker home bg
        CanvasHider.SetAlpha(priceCanvasGroup, 0.25f);
        purchasedOverlay.SetActive(true);
        crossOutOverlay.SetActive(true);
        Toggle.interactable = false;
    }

    public void Init(RoleplaySetCompletionCategory setCategory, RoleplaySetCompletionModal completionModal, CatalogItemData catalogData)
    {
        itemData = catalogData;
        priceId = skuData?.PriceId ?? -1; // -1 if NOT priced

        // Resets every purchased-state visual first, so reused options do not keep an owned look
        // from earlier data.
        CanvasHider.SetAlpha(itemCanvasGroup, 1);
        CanvasHider.SetAlpha(priceCanvasGroup, 1);
        purchasedOverlay.SetActive(false);
        crossOutOverlay.SetActive(false);
        Toggle.interactable = true;
        roleplaySetCompletionModal = completionModal;

        UpdateThumbnail();
        UpdatePrice();
        if (IsOwned) {
            SetPurchased();
        }
    }
    /// <summary>
    /// Only instantiates the prefab and returns its component; the caller must run Init before the
    /// option shows anything.
    /// </summary>
    public static RoleplaySetCompletionOption Create(GameObject completionOptionPrefab, Transform parent, RoleplaySetCompletionCategory display)
    {
        var option = Instantiate(completionOptionPrefab, parent, false);
        var completionOption = option.GetComponent<RoleplaySetCompletionOption>();
        return completionOption;
    }

    private void UpdateThumbnail()
    {
        // Hidden up front so every early return leaves no earlier thumbnail showing.
        itemThumbnail.gameObject.SetActive(false);

        if (!isItem) {
            Debug.LogError("No valid data found for RoleplaySetCompletionOption (name: " + name + " )");
            return;
        }

        var item = itemData.Value;

        // Support for color-icon pairs, instead of just a single icon
        if (item.variants == null || item.variants.Length < 1) {
            Debug.LogWarning("No color-icon pair assigned for item #" + item.id + " (label: " + item.label + " )!");
            return;
        }

        // Only the first variant's raster icon is used, and a null icon leaves the thumbnail
        // hidden.
        if (item.variants[0].rasterIcon != null) {
            itemThumbnail.gameObject.SetActive(true);
            itemThumbnail.sprite = item.variants[0].rasterIcon;
        }
    }

    private void UpdatePrice()
    {
        itemPrice.SetText("");

        if (!isItem) {
            Debug.LogError("No valid item data found for RoleplaySetCompletionOption (name: " + name + " )");
            return;
        }

        if (skuData == null) {
            Debug.LogError("No valid sku data found for RoleplaySetCompletionOption (name: " + name + " )");
            return;
        }
        // Any sku without a credit price gets the crystal icon.
        InventoryCurrencyType currencyType = (skuData.HasCreditPrice) ? InventoryCurrencyType.Credit : InventoryCurrencyType.Crystal;
        var currency = DataCollectionManager.instance.InventoryCurrencyData.GetCurrencyData(currencyType);
        currencyIcon.sprite = currency.PrimarySprite;
        itemPrice.SetText($"{skuData.BasePrice}");

        // The price text width has just changed, so the layout is rebuilt on a later frame.
        StartCoroutine(FixLayout());
    }

    private IEnumerator FixLayout()
    {
        // Disable and enable again so the variable width update works
        priceCanvasGroup.gameObject.SetActive(false);
        // Unity resumes after yielding a plain integer on the next frame, not after two frames.
        yield return 2;
        priceCanvasGroup.gameObject.SetActive(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(priceCanvasGroup.transform as RectTransform);

        yield break;
    }
}
