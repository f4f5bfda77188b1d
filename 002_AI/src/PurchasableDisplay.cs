/*
 * Shows one purchasable catalog item inside a purchase-confirmation view and carries out the
 * purchase when confirmed. SetPurchasable or SetForBlockCompletion fills in the icon or a 3D block
 * preview, the titles, descriptions, price text and button colors from the SKU.
 * SetForBlockCompletion also stores voxel data, which switches ConfirmPurchase to a crystal-paid
 * block purchase. The stored SKU, quantity, icon index and trait group are shared state that the
 * quantity buttons, the roleplay-set button and ConfirmPurchase read later, so one of the two
 * setters must run first. A purchase goes through the marketplace controller or a server coroutine
 * and ends by closing the marketplace modals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Daldatec.Catalog;
using Sirenix.OdinInspector;
using TMPro;
using u;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

public class PurchasableDisplay : MonoBehaviour
{
    [SerializeField]
    GameObject secondaryDisplay;
    [SerializeField]
    Image secondaryIcon;
    [SerializeField]
    internal PaperdollBody playerAvatarFemale;
    [SerializeField]
    internal PaperdollBody playerAvatar;
    [SerializeField] Image m_icon;
    [SerializeField] BuildPaletteItem blockPreviewParent;
    [SerializeField] Graphic m_buttonBackground;
    [SerializeField] Button purchaseButton;
    [SerializeField] TextMeshProUGUI confirmHeader;
    [SerializeField] TextMeshProUGUI confirmTitle;
    [SerializeField] TextMeshProUGUI secondaryTitle;
    [SerializeField] TextMeshProUGUI m_buttonText;
    [SerializeField] TextMeshProUGUI m_buttonText2;
    [SerializeField] TextMeshProUGUI m_description;
    [SerializeField] TextMeshProUGUI m_description2;
    [SerializeField] TextMeshProUGUI discountText;
    [SerializeField] TextMeshProUGUI quantityText;
    [SerializeField] GameObject discountRibbon;
    [SerializeField] GameObject popularRibbon;
    /// <summary>
    /// Extra objects shown only while a block SKU with a positive quantity is displayed; null
    /// entries are skipped.
    /// </summary>
    [SerializeField] GameObject[] qtyItems;
    [SerializeField] RectTransform blockThumbTrans;
    /// <summary>
    /// Y position given to blockThumbTrans while the quantity elements show; it goes back to 0 when
    /// they hide.
    /// </summary>
    [SerializeField] float thumbQtyOffset = 60;

    /// <summary>
    /// Indexed by crystal tier index in SetIcon, so every tier index used must lie within the
    /// array.
    /// </summary>
    [SerializeField] private Sprite[] crystalIcons;
    /// <summary>
    /// Indexed by the index passed to SetPurchasable when the SKU pays out credits.
    /// </summary>
    [SerializeField] private Sprite[] creditIcons;

    /// <summary>
    /// The 3D block preview created from voxel metadata. It is destroyed with DestroyImmediate
    /// before a new one is made, so at most one preview from this display sits under
    /// blockPreviewParent.
    /// </summary>
    GameObject previewBlock;

    SkuData m_skuData;

    /// <summary>
    /// Non-null only after SetForBlockCompletion, and while set it makes ConfirmPurchase take the
    /// crystal block purchase path instead of the SKU purchase request. SetPurchasable and
    /// SetCrystalDisplayBasedOnSkuData clear it.
    /// </summary>
    VoxelMetadata m_voxelData;

    /// <summary>
    /// Purchase quantity. The quantity buttons keep it within 1 to 20 with wrap-around, and
    /// SetPurchasable resets it to 1.
    /// </summary>
    int _quantity = 1;

    /// <summary>
    /// The index given to SetPurchasable; it picks the credit icon and is passed on with the
    /// purchase intent.
    /// </summary>
    int creditIconIndex;

    /// <summary>
    /// Seven slots per array, read by crystal tier index. IntializeArrays fills them with defaults
    /// while any entry is still unset.
    /// </summary>
    string[] crystalPrices = new string[7];
    string[] crystalValues = new string[7];
    string[] creditBonuses = new string[7];
    int[] crystalDiscounts = new int[7];

    /// <summary>
    /// Avatar trait group of the shown item, set only when the SKU has its own icon; the secondary
    /// display and the roleplay-set button depend on it.
    /// </summary>
    TraitGroupRecord currentTraitGroup = null;

    /// <summary>
    /// For DLC SKUs, puts the label first and the description on a new line inside a TextMeshPro
    /// size tag, giving "Label\n&lt;size=32&gt;Text"; otherwise it returns the plain description.
    /// </summary>
    string Description
    {
        get
        {
            if(m_skuData.HasDlc)
            {
                return $"{m_skuData.Label}\n<size=32>{m_skuData.Description}";
            }
            else
            {
                return m_skuData.Description;
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab under parent with worldPositionStays false, so the prefab's local
    /// position, rotation and scale apply relative to the new parent, and returns the copy's
    /// PurchasableDisplay component.
    /// </summary>
    public static PurchasableDisplay Create(PurchasableDisplay prefab, Transform parent) => Instantiate(
        prefab.gameObject,
        parent,
            false
        ).GetComponent<PurchasableDisplay>();

    /// <summary>
    /// Fills the display for a normal SKU. Per-item state is reset first so nothing from the
    /// previous SKU carries over; index selects the credit icon when the SKU pays out credits.
    /// </summary>
    public void SetPurchasable(SkuData skuData, int index = 0)
    {
        m_voxelData = null;
        currentTraitGroup = null;
        _quantity = 1;

        if(popularRibbon != null)
        {
            popularRibbon.SetActive(false);
        }

        if(confirmHeader != null)
        {
            confirmHeader.SetText("Confirm your purchase.");
        }

        // Bundles are rejected after the resets above have run. The voxel data, trait group and
        // quantity are therefore cleared, while m_skuData and creditIconIndex keep the previous
        // SKU.
        if(!skuData.Package.IsItem)
        {
            Debug.Log("Attempted to set a PurchasableDisplay with a bundle.");
            return;
        }

        m_skuData = skuData;
        creditIconIndex = index;

        // A package with crystals takes the crystal-tier branch below even if it also holds
        // credits; the credit icon is used only when there are no crystals.
        bool showingCrystalIcon = m_skuData.Package.crystal > 0;
        bool showingCreditIcon = m_skuData.Package.credit > 0;

        if(m_icon != null)
        {
            m_icon.gameObject.SetActive(true);
            m_icon.transform.localScale = Vector3.one;
        }

        if(blockPreviewParent != null)
        {
            blockPreviewParent.gameObject.SetActive(false);
        }



        ShowSecondary(false);
        ShowQtyElements(false);
        quantityText?.SetText("");

        IntializeArrays();

        // Without an SKU icon, the image comes from the package content, checked in the order
        // gizmos, blocks, credits, crystals; only the first match applies.
        if(m_skuData.Icon == null)
        {
            if(m_skuData.Package.ContainsGizmos)
            {
                if(blockPreviewParent != null)
                {
                    blockPreviewParent.gameObject.SetActive(false);
                }

                // The thumbnail arrives through a callback, which scales the icon up three times
                // and resets its tint to white before assigning the sprite.
                InventoryManager.GetDemoGizmoRecordById(m_skuData.GizmoId).SetThumbnail((sprite) =>
                {
                    m_icon.transform.localScale = new Vector3(3.0f, 3.0f, 3.0f);
                    m_icon.color = Color.white;
                    m_icon.sprite = sprite;
                });
            }
            else if(m_skuData.Package.ContainsBlocks)
            {
                if(m_icon != null)
                {
                    m_icon.gameObject.SetActive(false);
                }

                if(blockPreviewParent != null)
                {
                    blockPreviewParent.gameObject.SetActive(true);
                }

                var metaData = m_skuData.VoxelMetadata;

                // The old preview is removed at once so the new one does not sit beside it under
                // the same parent during this frame.
                if(previewBlock != null)
                {
                    DestroyImmediate(previewBlock);
                }

                if(metaData != null)
                {
                    previewBlock = metaData.Create(blockPreviewParent);
                    // The quantity badge appears only for a positive SKU quantity, for example
                    // "x5" when Quantity is 5.
                    if(m_skuData.Quantity > 0)
                    {
                        ShowQtyElements(true);
                        quantityText?.SetText("x" + m_skuData.Quantity);
                    }
                }
                else
                {
                    Debug.LogError("Couldn't find voxel data! Is VoxelDataManager in the scene??");
                }
            }
            else if(m_skuData.Package.ContainsCredits)
            {
                m_icon.sprite = MarketplaceController.Credits.fallbackImage;
            }
            else if(m_skuData.Package.ContainsCrystals)
            {
                m_icon.sprite = MarketplaceController.Crystals.fallbackImage;
            }
        }
        else
        {
            m_icon.sprite = m_skuData.Icon;

            // With an explicit icon, the SKU is treated as an avatar item. The secondary set
            // display appears only when its trait group exists and the player does not own the
            // complete set.
            Daldatec.Catalog.AvatarItemLookupData itemLookupData = m_skuData.AvatarItem;
            currentTraitGroup = AvatarItemManager.GetTraitGroupRecord(itemLookupData.Group);
            if(currentTraitGroup != null)
            {
                ShowSecondary(!currentTraitGroup.OwnsCompleteSet());
            }
        }

        if(showingCrystalIcon) //Crystal Purchase
        {
            if(m_buttonText2 != null)
            {
                m_buttonText2.gameObject.SetActive(true);
            }

            // A result of -1 means the product key is not a crystal tier key, and the
            // tier-specific price, icon and ribbon are then left as they are.
            int tierIndex = InAppPurchaseManager.tierKeys.FindIndex(m_skuData.ProductKey);

            if(tierIndex != -1) //This is one of the crystal tier products
            {
                // Only tier index 3 gets the popular ribbon; the ribbon was hidden at the top of
                // this method.
                bool showPopularRibbon = tierIndex == 3;
                SetCrystalDisplayBasedOnSkuData(tierIndex, m_skuData.ProductKey, showPopularRibbon);
            }

            if(confirmTitle != null)
            {
                confirmTitle.SetText(m_skuData.Label);
            }

            if(m_description != null)
            {
                // Commas are removed from the crystal descriptions, so "1,000" displays as "1000".
                m_description.SetText(m_skuData.Description.Replace(",", ""));
            }

            m_description2?.gameObject?.SetActive(false);

            if(m_description2 != null)
            {
                m_description2.SetText(m_skuData.Description2.Replace(",", ""));
            }
        }
        else //Other purchase types
        {
            if(m_buttonText2 != null)
            {
                m_buttonText2.gameObject.SetActive(false);
            }

            // Non-crystal SKUs show the SKU's own price text; RefreshQuatityBasedVisuals replaces
            // it when the quantity changes.
            m_buttonText.text = m_skuData.PriceText; //Default to price

            if(showingCreditIcon)
            {
                SetIcon(creditIconIndex, showingCreditIcon);
            }

            if(confirmTitle != null)
            {
                confirmTitle.SetText(m_skuData.Label);
            }

            if(m_description != null)
            {
                m_description.SetText(m_skuData.Description);
            }

            m_description2?.gameObject?.SetActive(false);

            if(m_description2 != null && m_skuData.Description2 != null)
            {
                m_description2.SetText(m_skuData.Description2);
            }
        }

        // Button.colors is a ColorBlock struct, so it is copied, changed and assigned back. Normal
        // and highlighted use the currency color, pressed uses its dark color, and disabled keeps
        // the existing value.
        var colors = purchaseButton.colors;
        colors.normalColor = m_skuData.Currency.color;
        colors.highlightedColor = m_skuData.Currency.color;
        colors.pressedColor = m_skuData.Currency.darkColor;
        colors.disabledColor = purchaseButton.colors.disabledColor;
        purchaseButton.colors = colors;
        purchaseButton.interactable = true;
        m_buttonText.color = m_skuData.Currency.textColor;
    }

    /// <summary>
    /// Fills the display for completing a gizmo part with a specific voxel block. Storing voxelData
    /// here switches ConfirmPurchase to the crystal block purchase, and the button text comes from
    /// the block's crystal price rather than from the SKU.
    /// </summary>
    public void SetForBlockCompletion(VoxelMetadata voxelData, SkuData skuData)
    {
        m_voxelData = voxelData;
        m_skuData = skuData;
        currentTraitGroup = null;

        if(blockPreviewParent != null)
        {
            blockPreviewParent.gameObject.SetActive(false);
        }

        ShowSecondary(false);
        ShowQtyElements(false);
        quantityText?.SetText("");

        if(confirmHeader != null)
        {
            confirmHeader.SetText("Complete your gizmo part?");
        }

        if(m_icon != null)
        {
            m_icon.gameObject.SetActive(false);
        }

        if(blockPreviewParent != null)
        {
            blockPreviewParent.gameObject.SetActive(true);
        }

        if(previewBlock != null)
        {
            DestroyImmediate(previewBlock);
        }

        if(voxelData != null)
        {
            previewBlock = voxelData.Create(blockPreviewParent);
        }
        else
        {
            Debug.LogError("Couldn't find voxel data! Is VoxelDataManager in the scene??");
        }

        if(m_buttonText2 != null)
        {
            m_buttonText2.gameObject.SetActive(true);
        }

        if(confirmTitle != null)
        {
            confirmTitle.SetText(m_skuData.Label);
        }

        if(m_description != null)
        {
            m_description.SetText(m_skuData.Description.Replace(",", ""));
        }

        m_description2?.gameObject?.SetActive(false);

        if(m_description2 != null)
        {
            m_description2.SetText(m_skuData.Description2.Replace(",", ""));
        }

        purchaseButton.interactable = true;

        CurrencyData crystalCurrency = MarketplaceController.Crystals;
        // The button colors come from the crystal currency whatever the SKU's currency is.
        purchaseButton.colors = crystalCurrency.GetColorBlock();
        m_buttonText.color = crystalCurrency.textColor;
        m_buttonText.SetText(voxelData.CrystalPriceTextForButtons);

        m_buttonText.color = m_skuData.Currency.textColor;
    }
    /// <summary>
    /// Locks or unlocks the purchase while a request is pending. The button and the modal's dismiss
    /// button follow enabled, and the button text switches to the currency's dark text color while
    /// locked.
    /// </summary>
    public void EnablePurchaseObjectsDuringPurchase(bool enabled)
    {
        purchaseButton.interactable = enabled;

        if(enabled)
        {
            ModalWindow.instance.ShowDismissButton();
        }
        else
        {
            ModalWindow.instance.HideDismissButton();
        }

        m_buttonText.color = enabled ? m_skuData.Currency.textColor : m_skuData.Currency.darkTextColor;
    }

    /// <summary>
    /// Applies the tier-specific price text, value text, icon and popular ribbon for a crystal
    /// tier. The key comparison guards against an index that does not belong to productKey; on a
    /// mismatch only the header and the cleared voxel data change.
    /// </summary>
    void SetCrystalDisplayBasedOnSkuData(int index, string productKey, bool showPopularRibbon)
    {
        m_voxelData = null;

        if(confirmHeader != null)
        {
            confirmHeader.SetText("Confirm your purchase.");
        }

        if(productKey.Equals(InAppPurchaseManager.tierKeys[index]))
        {
            m_buttonText.text = crystalPrices[index];

            if(m_buttonText2 != null)
            {
                m_buttonText2.SetText(crystalValues[index]);
            }

            SetDiscountText(index, crystalDiscounts[index]);
            SetIcon(index, false);

            if(showPopularRibbon && popularRibbon != null)
            {
                popularRibbon.SetActive(true);
            }
        }
    }

    void ShowQtyElements(bool show)
    {
        // Passes thumbQtyOffset (60 by default) or 0 to SetPosY on the block thumbnail, then
        // toggles every non-null quantity object.
        if(blockThumbTrans)
        {
            var x = show ? thumbQtyOffset : 0;

            blockThumbTrans.SetPosY(x);
        }
        for(var i = 0; i < qtyItems.Length; i++)
        {
            if(qtyItems[i] == null)
            {
                continue;
            }
            qtyItems[i].SetActive(show);
        }
    }

    /// <summary>
    /// Showing the secondary display needs currentTraitGroup to be set, since both the paperdoll
    /// and the title read it; hiding only deactivates the object.
    /// </summary>
    void ShowSecondary(bool show)
    {
        if(secondaryDisplay == null)
        {
            return;
        }

        secondaryDisplay.SetActive(show);
        if(show)
        {
            UpdatePaperdoll();
            secondaryTitle.SetText(currentTraitGroup.content.en.title);
        }
    }

    //update paperdoll 
    void UpdatePaperdoll()
    {
        // Picks the male or female paperdoll from the body-type byte of the stored appearance,
        // hiding both first so only one stays visible. It then dresses that paperdoll with every
        // item of the trait group's abridged set and applies the salon's hair dye, which is null
        // when there is no salon instance.
        bool isMale = LoginManager.appearance[AvatarOutfitData.bodyTypeOffset] == (byte)Gender.Male;
        playerAvatar.gameObject.SetActive(false);
        playerAvatarFemale.gameObject.SetActive(false);
        PaperdollBody paperdoll = isMale ? playerAvatar : playerAvatarFemale;
        paperdoll.gameObject.SetActive(true);
        paperdoll.UpdateValues();
        List<AvatarItemLookupData> completeSet = currentTraitGroup.SetItemsAbridged;
        for(int i = 0; i < completeSet.Count; i++)
        {
            AvatarItemData itemData = AvatarItemManager.GetItemWithMeshData(completeSet[i].FriendlyId);
            paperdoll.SetValues(completeSet[i].PartCategory, itemData);
        }

        paperdoll.SetHairDye(SalonController.instance?.GetHairDye());
    }

    void SetDiscountText(int index, int discountAmt)
    {
        if(discountText == null)
        {
            return;
        }
    }

    /// <summary>
    /// The index must lie within the chosen sprite array: credit SKUs use creditIcons and crystal
    /// tiers use crystalIcons.
    /// </summary>
    void SetIcon(int index, bool isCredits)
    {
        if(isCredits)
        {
            m_icon.sprite = creditIcons[index];
        }
        else
        {
            m_icon.sprite = crystalIcons[index];
        }
    }

    public void SetRechargeable(int type)
    {
    }

    public void OpenPurchaseConfirmModal()
    {
        MarketplaceController.instance.ExpressPurchaseIntent(m_skuData, creditIconIndex);
    }

    /// <summary>
    /// Checks funds before any request: if the price exceeds the player's balance, the currency
    /// purchase modal opens and nothing else happens. Block completion compares the block's crystal
    /// price. Otherwise BasePrice times quantity is compared against credits or crystals, depending
    /// on the SKU currency; a price of 150 × 3 = 450 against a balance of 400 opens the modal.
    /// </summary>
    public void ConfirmPurchase()
    {
        if(m_voxelData)
        {
            if(m_voxelData.CrystalPriceValue > LoginManager.player.crystals)
            {
                MarketplaceController.instance.OpenCurrencyPurchaseModal(MarketplaceController.Crystals);
                return;
            }
            else
            {
                TRoutine.Start(PurchaseBlockWithPipsRoutine(Close));
            }
        }
        else
        {
            if(m_skuData.Currency.key == MarketplaceController.Credits.key && m_skuData.BasePrice * _quantity > LoginManager.player.credits)
            {
                MarketplaceController.instance.OpenCurrencyPurchaseModal(MarketplaceController.Credits);
                return;
            }
            else if(m_skuData.Currency.key == MarketplaceController.Crystals.key && m_skuData.BasePrice * _quantity > LoginManager.player.crystals)
            {
                MarketplaceController.instance.OpenCurrencyPurchaseModal(MarketplaceController.Crystals);
                return;
            }
            else
            {
                // Both outcomes unlock the purchase controls again; Close is passed as the third
                // argument of the request.
                Action successAction = () =>
                {
                    EnablePurchaseObjectsDuringPurchase(true);
                };
                Action failureAction = () =>
                {
                    EnablePurchaseObjectsDuringPurchase(true);
                };
                MarketplaceController.instance.SubmitPurchaseRequest(m_skuData, _quantity, Close, null, successAction, failureAction);
            }
        }
        // Reached only after a request has started. The purchase controls stay locked until a
        // callback unlocks them, and gizmo packages also pop every window.
        EnablePurchaseObjectsDuringPurchase(false);
        CatalogItemDisplay.SetPurchaseState(true);

        if(m_skuData.Package.ContainsGizmos)
        {
            WindowManager.PopAllWindows();
        }
    }

    /// <summary>
    /// Posts the block purchase. On success and on error alike it refreshes the player record and
    /// runs onComplete, which ConfirmPurchase sets to Close. Without voxel data it ends at once.
    /// </summary>
    IEnumerator PurchaseBlockWithPipsRoutine(Action onComplete = null)
    {
        if(m_voxelData == null)
        {
            yield break;
        }

        yield return Server.PostPurchaseGizmoBlockWithPips(
            m_voxelData.FriendlyId,
            (BlockPipPurchaseResponse response) =>
            {
                Server.GetPlayerRecord(httpResponse =>
                    {
                        MarketplaceController.instance.PurchaseResponsePlayerRecordRefresh(httpResponse);
                    });
                onComplete?.Invoke();
            },
            (errorMap) =>
            {
                Debug.LogError("ERROR PostPurchaseGizmoBlockWithPips");
                Server.GetPlayerRecord(httpResponse =>
                {
                    MarketplaceController.instance.PurchaseResponsePlayerRecordRefresh(httpResponse);
                });
                onComplete?.Invoke();
            });
        // Waits two more frames after the server call has been yielded before the routine ends.
        yield return TRoutine.WaitFrames(2);
    }

    /// <summary>
    /// Restores the quick palette's block preview only on layouts that have a block preview parent,
    /// then closes the marketplace modals.
    /// </summary>
    void Close()
    {
        if(blockPreviewParent != null)
        {
            QuickPalette.instance.TrySetBlockPreviewForEmpty(BuildPaletteGroup.currentBuildTooItemMetaData);
        }

        MarketplaceController.instance.CloseMarketplaceModals();
    }

    /// <summary>
    /// Refills each array with defaults whenever it holds an unset entry: a null string, or, for
    /// discounts, any value of 0 or less. The arrays start with seven nulls or zeros, so the first
    /// call fills all of them and later calls leave them alone.
    /// </summary>
    void IntializeArrays()
    {
        if(crystalPrices.IsNullOrEmpty() || crystalPrices.AnyElementNull())
        {
            crystalPrices[0] = "$0.99";
            crystalPrices[1] = "$4.99";
            crystalPrices[2] = "$9.99";
            crystalPrices[3] = "$19.99";
            crystalPrices[4] = "$29.99";
            crystalPrices[5] = "$49.99";
            crystalPrices[6] = "$99.99";
        }

        if(crystalValues.IsNullOrEmpty() || crystalValues.AnyElementNull())
        {
            crystalValues[0] = "";
            crystalValues[1] = "";
            crystalValues[2] = "";
            crystalValues[3] = "";
            crystalValues[4] = "";
            crystalValues[5] = "";
            crystalValues[6] = "";
        }

        if(crystalDiscounts.IsNullOrEmpty() || crystalDiscounts.Any(e => e <= 0))
        {
            crystalDiscounts[0] = 50;
            crystalDiscounts[1] = 80;
            crystalDiscounts[2] = 80;
            crystalDiscounts[3] = 80;
            crystalDiscounts[4] = 60;
            crystalDiscounts[5] = 60;
            crystalDiscounts[6] = 50;
        }

        if(creditBonuses.IsNullOrEmpty() || creditBonuses.AnyElementNull())
        {
            creditBonuses[0] = "";
            creditBonuses[1] = "";
            creditBonuses[2] = "";
            creditBonuses[3] = "";
            creditBonuses[4] = "";
            creditBonuses[5] = "";
            creditBonuses[6] = "";
        }

    }

    /// <summary>
    /// Does nothing unless the shown item has a trait group, which SetPurchasable sets only for
    /// SKUs with their own icon.
    /// </summary>
    public void UE_OpenRoleplaySetModal()
    {
        if(currentTraitGroup == null)
        {
            return;
        }

        MarketplaceController.instance.OpenRoleplaySetModal(currentTraitGroup);
    }

    /// <summary>
    /// Cycles upward through 1 to 20, so the step after 20 wraps to 1.
    /// </summary>
    public void UE_IncreaseQuantity()
    {
        _quantity++;

        if(_quantity > 20)
        {
            _quantity = 1;
        }

        RefreshQuatityBasedVisuals();
    }

    /// <summary>
    /// Cycles downward, so the step below 1 wraps to 20.
    /// </summary>
    public void UE_ReduceQuantity()
    {
        _quantity--;

        if(_quantity < 1)
        {
            _quantity = 20;
        }

        RefreshQuatityBasedVisuals();
    }

    void RefreshQuatityBasedVisuals()
    {
        // The price shown is BasePrice times quantity, formatted by the SKU. A base price of 150
        // at quantity 3 shows the formatted 450, and the badge reads "x3".
        int basePrice = m_skuData.BasePrice * _quantity;

        m_buttonText.text = m_skuData.FormatPrice(basePrice);

        quantityText?.SetText($"x{_quantity}");
    }
}


/// <summary>
/// Plain holder for one currency price entry; Discount and Bonus start at -1 and the strings start
/// empty.
/// </summary>
public class CurrencyPriceData
{
    public string DisplayName = "";
    public string DisplayPrice = ""; //Primary Button Text
    public string DisplayValueDiscount = ""; //Secondary Button Text (Within button)
    public int Discount = -1;
    public int Bonus = -1;
}
