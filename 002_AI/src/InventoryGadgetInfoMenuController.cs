/*
 * Shows a detail window for one gadget record and runs its purchase. Push or PushRental stores the
 * record in currentGadgetRecord and rebuilds the whole view through
 * ProcessViewBasedOnGadgetRecord. The rebuild adds a 3D mesh, a projectile sprite, pips, feature
 * and stat elements and price buttons, then applies panel toggles for the HIDDEN, LOCKED, UNLOCKED
 * or OWNED state. There are two purchase paths: a crystal purchase posted to the server with pips,
 * and a SKU purchase submitted through MarketplaceController. Both end by refreshing the gadget
 * inventory cache and rebuilding the view from the refreshed record. Spawned meshes and element
 * instances are kept in fields and lists so that each rebuild, Pop or network error can destroy
 * them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using TMPro;
using EvviNex;
using EvviNex.TRoutines;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

public class InventoryGadgetInfoMenuController : SingleWindow<InventoryGadgetInfoMenuController>
{
    [SerializeField] private Image backgroundImage;
    /// <summary>
    /// Receives the rarity's inner gradient on every rebuild, and is disabled together with its
    /// graphic in the rental layout.
    /// </summary>
    [SerializeField] private UIMultiGradient uiMultiGradient;

    [SerializeField] private RectTransform gadgetParentPanel;

    [SerializeField] private RectTransform projectileParentPanel;
    [SerializeField] private RectTransform gadgetTitlePanel;
    [SerializeField] private RectTransform projectPanel;
    [SerializeField] private RectTransform topToolbarPanel;
    /// <summary>
    /// Shown for HIDDEN, LOCKED and UNLOCKED gadgets and hidden for OWNED ones; the state toggles
    /// set it again after the rebuild's first pass.
    /// </summary>
    [SerializeField] private Image lockedImage;
    [SerializeField] private TextMeshProUGUI gadgetTitleHeaderText;
    [SerializeField] private TextMeshProUGUI gadgetTitleBodyText;
    /// <summary>
    /// Holds the hidden-gadget message, an empty string for LOCKED and UNLOCKED, or the owned
    /// message, depending on the state toggle last applied.
    /// </summary>
    [SerializeField, FormerlySerializedAs("gadgetHiddenHeadetText")] private TextMeshProUGUI gadgetFeaturesMessageText;
    [SerializeField] private Image projectileImage;

    [SerializeField] private ToggleStateRectTransform gadgetParentPanelToggleStateRectTransform;
    [SerializeField] private ToggleStateRectTransform gadgetStatsPanelToggleStateRectTransform;

    [SerializeField] private Button rentalButton;
    [SerializeField] private ButtonEvent flipStatsInfoPanelButton;
    /// <summary>
    /// Priced with the record's crystal price text, and made visible by the LOCKED toggle; its
    /// click opens the currency modal and then posts a pip purchase.
    /// </summary>
    [SerializeField] private InventorySlotPurchaseButton purchaseToUnlockAndOwnButton;

    /// <summary>
    /// Priced with the record's unlock price text, and made visible by the UNLOCKED toggle; its
    /// click opens the currency modal and then submits the SKU purchase.
    /// </summary>
    [SerializeField] private InventorySlotPurchaseButton purchaseToOwnButton;

    // gadgetFeaturesElementsParent, gadgetFeaturesIconsParent, gadgetFeaturesPanel
    [SerializeField, FormerlySerializedAs("gadgetFeatureElementsParent")]
    private RectTransform gadgetFeaturesElementsParent;

    [SerializeField] private RectTransform gadgetFeaturesIconsParent;
    [SerializeField] private RectTransform gadgetFeaturesPanel;
    [SerializeField] private RectTransform gadgetProgressPanel;
    [SerializeField] private RectTransform gadgetStatsPanel;
    [SerializeField] private InventorySlotPipView pipsView;
    [SerializeField] private Vector3 gadgetRotation = new Vector3(0f, -90f, 0f);
    /// <summary>
    /// Uniform local scale set on the gadget mesh's parent transform before the per-gadget menu
    /// scale is applied to the mesh itself, so 600 with a menu scale of 1.5 gives the mesh an
    /// effective 900 relative to the parent's parent.
    /// </summary>
    [SerializeField] private float gadgetScale = 600f;

    [SerializeField]
    private Vector3 projectileRotation = new Vector3(0f, -90f, 0f);

    [SerializeField] private float projectileScale = 600f;

    /// <summary>
    /// Swapped into every child renderer's material when the gadget is HIDDEN, so the mesh reads as
    /// a black shape.
    /// </summary>
    [SerializeField, AssetsOnly] private Shader blackSilhouetteShader = null;
    [SerializeField, AssetsOnly] private InventoryGadgetFeatureElement inventoryGadgetFeatureElementPrefab = null;
    [SerializeField, AssetsOnly] private InventoryGadgetStatElement inventoryGadgetStatElementPrefab = null;

    /// <summary>
    /// Instances spawned by the last rebuild; the cleanup methods destroy each one and clear the
    /// list so that repeated rebuilds don't pile up elements.
    /// </summary>
    private List<InventoryGadgetFeatureElement> gadgetFeatureElements = new List<InventoryGadgetFeatureElement>();
    private List<InventoryGadgetStatElement> gadgetStatElements = new List<InventoryGadgetStatElement>();

    /// <summary>
    /// True while the card shows its back face; each state toggle and the flip handler set it and
    /// invoke the matching face event in the same step.
    /// </summary>
    private bool _showingBack = false;

    [SerializeField] private UnityEvent _onFlipToBack;
    [SerializeField] private UnityEvent _onFlipToFront;
    [SerializeField] private UnityEvent _onPurchaseSuccessful;

    private GameObject gadgetGameObject = null;
    private GameObject projectileGameObject = null;
    private GadgetRecord currentGadgetRecord = null;

    /// <summary>
    /// Handle for the pip purchase routine, reassigned on each purchase so only the latest request
    /// is tracked.
    /// </summary>
    private TRoutine purchaseGadgetTRoutine = TRoutine.Null;

    private const string hiddenGadgetFeatureMessageString = "Collect a Crafting Card to\nstart crafting this Equipment!";

    private const string ownedGadgetFeatureMessageString =
        "This Equipment is purchased\nand ready to take into\nQuickplay Matches!";

    #region TestStuff

    /// <summary>
    /// Inspector-only button that fires the purchase-success event without any purchase, so its
    /// listeners can be tried in the editor.
    /// </summary>
    [Button(ButtonSizes.Large)]
    void TestOnPurchase()
    {
        _onPurchaseSuccessful.Invoke();
    }

    #endregion

    #region SetGadgets

    public void Push(GadgetRecord gadgetRecord, Action onPurchase = null, Action onFailure = null)
    {
        // A null record would fail on its first member access in the rebuild, so the window is not
        // opened at all.
        if (gadgetRecord == null)
        {
            Debug.LogError("Tried to Open InventoryGadgetInfoMenuController menu with a NULL GadgetRecord!!!");
            return;
        }

        currentGadgetRecord = gadgetRecord;

        ProcessViewBasedOnGadgetRecord(gadgetRecord, false, onPurchase, onFailure);
        // Restores the normal layout, which matters if the same window was last shown through
        // PushRental.
        EnableObjectsForRewardRental(false);
        Push();
    }

    public void PushRental(GadgetRecord gadgetRecord, Action onPressEquip)
    {
        currentGadgetRecord = gadgetRecord;
        ProcessViewBasedOnGadgetRecord(gadgetRecord, false);
        EnableObjectsForRewardRental(true);
        // Clearing the listeners first means each rental push leaves exactly one handler, so a
        // press runs only the latest onPressEquip and then closes the window.
        rentalButton.onClick.RemoveAllListeners();
        rentalButton.onClick.AddListener(() =>
        {
            onPressEquip?.Invoke();
            Pop();
        });

        Push();
    }

    /// <summary>
    /// Called after a server round trip with a freshly fetched record; passing isPurchase on to the
    /// OWNED toggle keeps the stats and features panels as they were.
    /// </summary>
    private void RefreshOnServerResponse(GadgetRecord gadgetRecord, bool isPurchase)
    {
        CleanupGameObjects();
        currentGadgetRecord = gadgetRecord;
        ProcessViewBasedOnGadgetRecord(gadgetRecord, isPurchase);
    }

    private void ProcessViewBasedOnGadgetRecord(GadgetRecord gadgetRecord, bool isPurchase, Action onPurchase = null,
        Action onFailure = null)
    {
        // HIDDEN, LOCKED and UNLOCKED all count as not yet owned, so the lock icon shows for each
        // of them; the state toggle at the end sets it again.
        var gadgetIsHidden =
            gadgetRecord.State.IsEqualToOneOfThese(GadgetState.HIDDEN, GadgetState.LOCKED, GadgetState.UNLOCKED);
        lockedImage.gameObject.SetActive(gadgetIsHidden);

        var inventorySlotColorData = DataCollectionManager.instance.InventorySlotColorData.GetData(gadgetRecord.RarityColorType);

        uiMultiGradient.EffectGradient = inventorySlotColorData.InnerGradient;
        gadgetTitleHeaderText.SetText(gadgetRecord.GadgetLabelText);
        gadgetTitleBodyText.SetText(inventorySlotColorData.TextName);
        gadgetTitleBodyText.SetColor(inventorySlotColorData.BodyTextColor);

        // Old meshes and elements go before new ones are spawned, so a rebuild never shows two
        // meshes. Only the gadget mesh is spawned here, and the projectile is shown as a sprite.
        CleanupGameObjects();
        SetupGadgetMesh(gadgetRecord);
        SetupGadgetSprite(gadgetRecord, gadgetRecord.ProjectileSprite, projectileImage);
        pipsView.UpdatePipView(gadgetRecord);
        SetupGadgetFeatureElements(gadgetRecord);
        SetupGadgetStatElements(gadgetRecord);
        SetupPurchaseButtons(gadgetRecord, onPurchase, onFailure);
        // Runs last so that its SetActive calls override any visibility set by the setup steps
        // above.
        ProcessViewBasedOnGadgetRecordState(gadgetRecord, isPurchase);
    }

    private void ProcessViewBasedOnGadgetRecordState(GadgetRecord gadgetRecord, bool isPurchase)
    {
        switch (gadgetRecord.State)
        {
            case GadgetState.HIDDEN:
            // Any state that isn't listed falls through to the hidden layout together with HIDDEN.
            default:
                EnableGadgetHiddenElements(true);
                break;
            case GadgetState.LOCKED:
                EnableGadgetLockedElements(true);
                break;
            case GadgetState.UNLOCKED:
                EnableGadgetUnlockedElements(true);
                break;
            case GadgetState.OWNED:
                EnableGadgetOwnedElements(true, isPurchase);
                break;
        }
    }

    private void SetupGadgetSprite(GadgetRecord gadgetRecord, Sprite sprite, Image image)
    {
        // Starts from white each time so a tint from an earlier record doesn't carry over.
        image.color = Color.white;
        image.gameObject.SetActive(true);
        image.sprite = sprite;
        image.preserveAspect = true;

        if (gadgetRecord.State == GadgetState.HIDDEN)
        {
            image.color = Color.black;
        }

        // Checked after the HIDDEN tint, so a missing sprite ends up clear even for a hidden
        // gadget, rather than as a black box.
        if (image.sprite == null)
        {
            image.color = Color.clear;
        }
    }

    #endregion

    #region PurchaseButtons

    private void SetupPurchaseButtons(GadgetRecord gadgetRecord, Action onPurchase, Action onFailure)
    {
        // Listeners are removed before UpdateButton adds new ones, so a rebuild for the same or
        // another record doesn't stack click handlers.
        purchaseToUnlockAndOwnButton.ButtonEvent?.RemoveAllListeners();
        purchaseToOwnButton.ButtonEvent?.RemoveAllListeners();

        // The lambdas capture this record and these callbacks, so a click always acts on the
        // record that was current when the buttons were last set up.
        purchaseToUnlockAndOwnButton.UpdateButton(gadgetRecord.CrystalPriceText,
            () => OnPurchaseToUnlockAndOwnButtonClicked(gadgetRecord, onPurchase, onFailure));

        purchaseToOwnButton.UpdateButton(gadgetRecord.UnlockPriceText,
            () => OnPurchaseToOwnButtonClicked(gadgetRecord, onPurchase, onFailure));
    }

    private void OnPurchaseToUnlockAndOwnButtonClicked(GadgetRecord gadgetRecord, Action onPurchase, Action onFailure)
    {
        // The currency modal is given the crystal price; only its confirm callback runs
        // onPurchase, hides both buttons so they can't be pressed twice, and starts the pip
        // purchase with onFailure.
        MarketplaceController.instance?.OpenCurrencyPurchaseModal(false, gadgetRecord.CrystalPriceValue, () =>
        {
            onPurchase?.Invoke();
            EnablePurchaseButtons(false);
            PurchaseGadgetWithPips(gadgetRecord, onFailure: onFailure);
        });
    }

    private void OnPurchaseToOwnButtonClicked(GadgetRecord gadgetRecord, Action onPurchase, Action onFailure)
    {
        // This path passes true and the SKU's base price to the modal. On confirm it hides the
        // buttons and submits a purchase of one unit of the SKU.
        MarketplaceController.instance?.OpenCurrencyPurchaseModal(true, gadgetRecord.SkuData.BasePrice, () =>
        {
            onPurchase?.Invoke();
            EnablePurchaseButtons(false);

            onFailure -= () => { MarketplaceController.instance?.EnableCurrentActivePurchasableDisplayObjects(true); };
            // The failure delegate handed to the marketplace is extended with a handler that
            // re-enables its active purchasable display objects; the same action is also passed on
            // its own as CombinedFailureAction.
            onFailure += () => { MarketplaceController.instance?.EnableCurrentActivePurchasableDisplayObjects(true); };
            void CombinedFailureAction() => MarketplaceController.instance?.EnableCurrentActivePurchasableDisplayObjects(true);
            
            MarketplaceController.instance?.SubmitPurchaseRequest(gadgetRecord.SkuData, 1, () =>
            {
                UGen.GALogEvent("GadgetsUnlocked");
                OnUpdateGadgetsComplete(gadgetRecord);
            }, null, onFailure, CombinedFailureAction);
        });
    }

    private void EnablePurchaseButtons(bool enabled)
    {
        purchaseToUnlockAndOwnButton.SetActive(enabled);
        purchaseToOwnButton.SetActive(enabled);
    }

    private void EnablePurchasePanel(bool enabled)
    {
        // The unlock-and-own button's parent is taken as the container for both purchase buttons;
        // each null-conditional step lets a missing button or parent skip the call.
        var purchaseButtonContainer = purchaseToUnlockAndOwnButton?.transform?.parent;
        
        purchaseButtonContainer?.SetActive(enabled);
    }

    #endregion

    #region ShowUiElements

    /// <summary>
    /// Hidden gadgets hide the flip button, the stats panel and the progress panel, and show the
    /// features area with the crafting-card message. The purchase buttons are not touched here, and
    /// the card is forced to its front.
    /// </summary>
    public void EnableGadgetHiddenElements(bool enabled)
    {
        // Title
        lockedImage.SetActive(enabled);
        flipStatsInfoPanelButton.transform.parent.SetActive(!enabled);

        gadgetFeaturesMessageText.SetActive(enabled); // Message Text
        gadgetFeaturesMessageText.SetText(hiddenGadgetFeatureMessageString); // Message Text
        
        gadgetStatsPanel.SetActive(!enabled);
        gadgetFeaturesPanel.parent.SetActive(enabled);
        gadgetProgressPanel.SetActive(!enabled);
        _showingBack = false;
        _onFlipToFront.Invoke();
    }

    /// <summary>
    /// Same layout as UNLOCKED except for the buttons: LOCKED shows only the unlock-and-own button,
    /// while UNLOCKED shows only the buy-to-own button.
    /// </summary>
    public void EnableGadgetLockedElements(bool enabled)
    {
        // Title
        lockedImage.SetActive(enabled);
        flipStatsInfoPanelButton.transform.parent.SetActive(enabled);

        gadgetFeaturesMessageText.SetActive(!enabled); // Message Text
        gadgetFeaturesMessageText.SetText(""); // Message Text

        gadgetStatsPanel.SetActive(!enabled);
        gadgetFeaturesPanel.parent.SetActive(enabled);
        gadgetProgressPanel.SetActive(enabled);
        purchaseToUnlockAndOwnButton.SetActive(enabled);
        purchaseToOwnButton.SetActive(!enabled);
        _showingBack = false;
        _onFlipToFront.Invoke();
    }

    public void EnableGadgetUnlockedElements(bool enabled)
    {
        // Title
        lockedImage.SetActive(enabled);
        flipStatsInfoPanelButton.transform.parent.SetActive(enabled);

        gadgetFeaturesMessageText.SetActive(!enabled); // Message Text
        gadgetFeaturesMessageText.SetText(""); // Message Text

        gadgetStatsPanel.SetActive(!enabled);
        gadgetFeaturesPanel.parent.SetActive(enabled);
        gadgetProgressPanel.SetActive(enabled);
        purchaseToUnlockAndOwnButton.SetActive(!enabled);
        purchaseToOwnButton.SetActive(enabled);
        _showingBack = false;
        _onFlipToFront.Invoke();
    }

    /// <summary>
    /// Owned gadgets hide the lock icon and progress panel, show the owned message and turn the
    /// card to its back.
    /// </summary>
    public void EnableGadgetOwnedElements(bool enabled, bool isPurchase)
    {
        // Title
        lockedImage.SetActive(!enabled);
        flipStatsInfoPanelButton.transform.parent.SetActive(enabled);

        gadgetFeaturesMessageText.SetText(ownedGadgetFeatureMessageString);
        gadgetFeaturesMessageText.SetActive(enabled);

        gadgetProgressPanel.SetActive(!enabled);

        // After a purchase, the panels keep whatever the player was looking at; on a fresh open,
        // stats are shown and the features area is hidden.
        if (!isPurchase)
        {
            gadgetStatsPanel.SetActive(enabled);
            gadgetFeaturesPanel.parent.SetActive(!enabled);          
        }

        _showingBack = true;
        _onFlipToBack.Invoke();
    }

    public void UE_FlipGadgetFeaturesAndStatsPanel()
    {
        // Hidden gadgets have no stats to reveal, so the flip is ignored with no sound or
        // analytics event. A null record still allows the flip.
        if (currentGadgetRecord != null && currentGadgetRecord.State.IsEqualToOneOfThese(GadgetState.HIDDEN))
        {
            return;
        }

        // The card face is driven only by the two events; this flag just remembers which one was
        // fired last so the next call picks the other.
        if (!_showingBack)
        {
            _showingBack = true;
            _onFlipToBack.Invoke();
        }
        else
        {
            _showingBack = false;
            _onFlipToFront.Invoke();
        }

        MasterAudio.PlaySoundAndForget("FlipCard");
        UGen.GALogEvent("GadgetStatsFlip");
    }

    private Vector3 GetCenterPositionOfChildren(GameObject parentObject)
    {
        return Vector3.one;
    }

    #endregion

    #region SetupInfo

    private void SetupGadgetMeshes(GadgetRecord gadgetRecord)
    {
        CleanupGameObjects();
        SetupGadgetMesh(gadgetRecord);
        SetupProjectiletMesh(gadgetRecord);
    }

    private void SetupGadgetMesh(GadgetRecord gadgetRecord)
    {
        gadgetGameObject =
            InventoryManager.GetGadgetMeshByFriendlyId(gadgetRecord.friendlyId, true, gadgetParentPanel);
        gadgetGameObject.transform.ResetLocalPosition();
        // The parent's scale is set before the per-gadget values, so the menu settings below act
        // in that scaled space and replace the reset position.
        gadgetGameObject.transform.parent.SetLocalScale(gadgetScale);
        gadgetGameObject.transform.localPosition = gadgetRecord.GadgetItemData.GadgetMenuSettings.PositionOffset;
        gadgetGameObject.transform.localEulerAngles = gadgetRecord.GadgetItemData.GadgetMenuSettings.Rotation;
        gadgetGameObject.transform.localScale = gadgetRecord.GadgetItemData.GadgetMenuSettings.Scale * Vector3.one;

        // A hidden gadget is spawned normally and then recoloured, rather than loaded as a
        // separate silhouette asset.
        if (gadgetRecord.State == GadgetState.HIDDEN)
        {
            SetMeshesToBlackSilhouette(gadgetGameObject);
        }
    }

    private void SetupProjectiletMesh(GadgetRecord gadgetRecord)
    {
        projectileGameObject =
            InventoryManager.GetProjectileMeshByFriendlyId(gadgetRecord.friendlyId, true, projectileParentPanel);
        projectileGameObject.transform.ResetLocal();
        projectileGameObject.transform.SetLocalEulerAngles(projectileRotation);
        projectileGameObject.transform.SetLocalScale(projectileScale);
        projectileGameObject.AddComponent<UGenUIMesh>();

        if (gadgetRecord.State == GadgetState.HIDDEN)
        {
            SetMeshesToBlackSilhouette(projectileGameObject);
        }
    }

    private void SetMeshesToBlackSilhouette(GameObject parentGameObject)
    {
        // GetComponentsInChildren also includes renderers on the root object, so the whole mesh
        // hierarchy is recoloured.
        var renderers = parentGameObject.GetComponentsInChildren<UnityEngine.Renderer>();
        if (renderers == null) return;

        renderers.ForEach(item =>
        {
            // Renderer.material gives this renderer its own material instance, so the shared asset
            // keeps its look. Color is set directly and, where the shader exposes the colour
            // property, through SetColor as well.
            item.material.shader = blackSilhouetteShader;
            item.material.color = Color.black;

            if (item.material.HasProperty(MaterialProp.Color))
            {
                item.material.SetColor(MaterialProp.Color, Color.black);
            }
        });
    }

    #endregion

    #region SetupElements

    private void SetupGadgetFeatureElements(GadgetRecord gadgetRecord)
    {
        // Old elements and their icons are destroyed first; with no feature data the list simply
        // stays empty.
        CleanupInventoryGadgetFeatureElements();

        var gadgetFeatureDatas = gadgetRecord.GadgetFeatureData;
        if (gadgetFeatureDatas == null) return;

        gadgetFeatureDatas.ForEach(item =>
        {
            var instance =
                Instantiate(inventoryGadgetFeatureElementPrefab, gadgetFeaturesElementsParent);
            instance.UpdateGadgetFeatures(item);
            // Each feature element also creates an icon under the separate icons parent, and
            // cleanup removes it through DestroyGadgetFeatureIcon.
            instance.CreateGadgetFeatureIconForStatsPanel(gadgetFeaturesIconsParent);
            gadgetFeatureElements.Add(instance);
        });
    }

    private void SetupGadgetStatElements(GadgetRecord gadgetRecord)
    {
        CleanupInventoryGadgetStatElements();

        var gadgetStatDatas = gadgetRecord.GadgetStatData;
        if (gadgetStatDatas == null) return;

        gadgetStatDatas.ForEach(item =>
        {
            var instance =
                Instantiate(inventoryGadgetStatElementPrefab, gadgetStatsPanel);
            // The stat's value comes from the record rather than the stat data, so the same data
            // entry can show different numbers per gadget.
            var statValue = gadgetRecord.GetStatValue(item.StatType);
            instance.UpdateGadgetStats(item, statValue);
            gadgetStatElements.Add(instance);

            if (item.StatType == GadgetStatType.Damage)
            {
                // For the Damage stat, the first feature in the record's order that is Poison,
                // Vampire or Fire sets the colour; with Fire then Poison listed, Fire's colour is
                // used, and with none of them the default colour stays.
                var gadgetFeatureData = gadgetRecord.GadgetFeatureData.Select(i =>
                        i.FeatureType.IsEqualToOneOfThese(GadgetFeatureType.Poison, GadgetFeatureType.Vampire,
                            GadgetFeatureType.Fire)
                            ? i
                            : null)
                    .WhereNotNull().FirstElement();
                if (gadgetFeatureData != null)
                {
                    instance.UpdateStatColor(gadgetFeatureData.FeatureColor);
                }
            }
        });
    }

    private void CleanupInventoryGadgetFeatureElements()
    {
        gadgetFeatureElements?.ForEach(item =>
        {
            if (item != null)
            {
                item.DestroyGadgetFeatureIcon();

                if (item.gameObject != null)
                {
                    // DestroyImmediate removes the element at once rather than at the end of the
                    // frame, so the new elements spawned in the same call don't sit beside the old
                    // ones.
                    DestroyImmediate(item?.gameObject);
                }
            }
        });

        gadgetFeatureElements.Clear();
    }

    private void CleanupInventoryGadgetStatElements()
    {
        gadgetStatElements?.ForEach(item =>
        {
            if (item != null && item.gameObject != null)
            {
                DestroyImmediate(item?.gameObject);
            }
        });

        gadgetStatElements.Clear();
    }

    #endregion

    #region Cleanup/ObjectEnables

    /// <summary>
    /// Shared teardown for rebuilds, Pop and network errors: it destroys both meshes and all
    /// tracked feature and stat elements.
    /// </summary>
    private void CleanupGameObjects()
    {
        if (gadgetGameObject != null)
        {
            DestroyImmediate(gadgetGameObject);
        }

        if (projectileGameObject != null)
        {
            DestroyImmediate(projectileGameObject);
        }

        CleanupInventoryGadgetFeatureElements();
        CleanupInventoryGadgetStatElements();
    }

    private void EnableGameObjectMeshes(bool enabled)
    {
        if (gadgetGameObject != null)
        {
            gadgetGameObject.SetActive(enabled);
        }

        if (projectileGameObject != null)
        {
            projectileGameObject.SetActive(enabled);

        }
    }

    #endregion

    #region Purchase

    private void PurchaseGadgetWithPips(GadgetRecord gadgetRecord, Action onSuccess = null,
        Action onFailure = null)
    {
        // A new purchase replaces the routine held in the handle instead of starting a second,
        // untracked routine.
        purchaseGadgetTRoutine =
            purchaseGadgetTRoutine.Restart(PurchaseGadgetWithPipsRoutine(gadgetRecord, onSuccess, onFailure));
    }

    private IEnumerator PurchaseGadgetWithPipsRoutine(GadgetRecord gadgetRecord, Action onSuccess,
        Action onFailure)
    {
        // The success path runs the caller's onSuccess before the handler, and the failure path
        // runs onFailure before the error handler.
        yield return u.Server.PostPurchaseGadgetsWithPips(gadgetRecord.friendlyId, response =>
        {
            onSuccess?.Invoke();
            OnPostPurchaseGadgetsWithPipsSucceeded(response);
        }, errorMap =>
        {
            onFailure?.Invoke();
            OnPostPurchaseGadgetsWithPipsFailed(errorMap);
        });
        // Holds the routine for two more frames after the server call returns.
        yield return TRoutine.WaitFrames(2);
    }

    #endregion

    #region OnPurchaseResponse

    /// <summary>
    /// With a record, the gadget is moved to the front of the loadout and the inventory and
    /// thumbnails are refreshed. Without one, only the marketplace and the gadget cache are
    /// refreshed.
    /// </summary>
    private void OnUpdateGadgetsComplete(GadgetRecord gadgetRecord = null)
    {
        MarketplaceController.instance.RefreshAfterClaim();

        // Make sure gadget is the first gadget in the loadout
        if (gadgetRecord != null)
        {
            InventoryManager.UpdateCurrentGadgetLoadoutFirstAvailable(gadgetRecord);
            InventoryManager.UpdateInventory();
            InventoryMenuController.instance.RefreshGadgetThumbnails();
        }

        // The gadget cache is refetched, and the view rebuilt, only while this window is pushed or
        // active, so a closed window spawns no meshes.
        if (isPushed || gameObject.activeSelf)
        {
            InventoryManager.UpdateInventory(InventoryType.Gadgets, true, OnInventoryGadgetsCacheUpdated);
        }
    }

    private void OnInventoryGadgetsCacheUpdated()
    {
        if (currentGadgetRecord != null)
        {
            // The record is looked up again by friendlyId because the cache refresh supplies a new
            // record with the new state; if it is gone, the view is left as it is.
            var gadgetRecord = InventoryManager.GetGadgetRecordByFriendlyId(currentGadgetRecord.friendlyId);
            if (gadgetRecord != null)
            {
                RefreshOnServerResponse(gadgetRecord, true);
            }
        }
    }

    private void OnPostPurchaseGadgetsWithPipsSucceeded(GadgetsPostResponse response)
    {
        // A null response is ignored: no event fires, the buttons stay hidden, and the view isn't
        // refreshed.
        if (response != null)
        {
            UGen.GALogEvent("GadgetsUnlocked");
            _onPurchaseSuccessful.Invoke();
            // No record is passed, so a pip purchase doesn't change the loadout order; the cache
            // callback still rebuilds the view if the window is open.
            InventoryManager.UpdateInventory(InventoryType.Gadgets, true, () => OnUpdateGadgetsComplete());
        }
    }

    private void OnPostPurchaseGadgetsWithPipsFailed(ErrorMap error)
    {
        if (error != null)
        {
            // Each error entry is logged as its key and value joined by a comma.
            error.ForEach(e => { Debug.LogError(e.Key + ", " + e.Value); });
        }

        // The view is rebuilt from the cached record so it shows the server's current state after
        // the failed attempt.
        if (currentGadgetRecord != null)
        {
            var gadgetRecord = InventoryManager.GetGadgetRecordByFriendlyId(currentGadgetRecord.friendlyId);
            if (gadgetRecord != null)
            {
                RefreshOnServerResponse(gadgetRecord, true);
            }
        }

        // Runs after the rebuild, so both purchase buttons end up visible whatever the state
        // toggle chose.
        EnablePurchaseButtons(true);
    }

    #endregion

    #region WindowEvents

    public override void Push(bool isModal = false)
    {
        UIManager.SetOrthographic(true);
        // Whether the inventory is open decides the multi-window mode, and also whether the
        // purchase buttons' container is shown at all.
        PushAsMultiWindow(InventoryManager.InventoryIsOpen);
        EnablePurchasePanel(InventoryManager.InventoryIsOpen);
    }

    public override void Pop()
    {
        InventoryMenuController.instance?.UpdateNewAlerts();
        // Meshes and elements are destroyed on close rather than hidden, so the next push always
        // builds them from scratch.
        CleanupGameObjects();
        UIManager.SetOrthographic(false);
        PopAsMultiWindow(InventoryManager.InventoryIsOpen);
    }

    public override void OnEscapeBack()
    {
        Pop();
    }

    /// <summary>
    /// Tears down the same objects and camera mode as Pop before the base class handles the error.
    /// </summary>
    public override void OnNetworkError()
    {
        CleanupGameObjects();
        UIManager.SetOrthographic(false);
        base.OnNetworkError();
    }

    private void PopInventoryMenu()
    {
        if (InventoryMenuController.instance.isPushed)
            InventoryMenuController.instance.Pop();
    }

    public override void OnModalWindow(bool modalOpened = true)
    {
        // When the modal is open we want to dissable the mesh
        EnableGameObjectMeshes(!modalOpened);
    }

    /// <summary>
    /// The rental layout hides the title, flip button, projectile panel, gradient and toolbar,
    /// shows the rental button, and moves the two toggled rect transforms to their secondary state;
    /// false restores each of them.
    /// </summary>
    [Button]
    private void EnableObjectsForRewardRental(bool isRewardRental)
    {
        if (isRewardRental)
        {
            gadgetTitlePanel?.gameObject.SetActive(false);
            flipStatsInfoPanelButton?.transform?.parent?.SetActive(false);
            projectPanel?.SetActive(false);
            uiMultiGradient?.SetEnabled(false);
            uiMultiGradient?.Graphic?.SetEnabled(false);
            topToolbarPanel.SetActive(false);
            rentalButton?.SetActive(true);
            gadgetParentPanelToggleStateRectTransform?.ToggleToSecondaryState();
            gadgetStatsPanelToggleStateRectTransform?.ToggleToSecondaryState();
        }
        else
        {
            gadgetTitlePanel?.gameObject.SetActive(true);
            flipStatsInfoPanelButton?.transform?.parent?.SetActive(true);
            projectPanel?.SetActive(true);
            uiMultiGradient?.SetEnabled(true);
            uiMultiGradient?.Graphic?.SetEnabled(true);
            topToolbarPanel.SetActive(true);
            rentalButton?.SetActive(false);
            gadgetParentPanelToggleStateRectTransform?.ToggleToPrimaryState();
            gadgetStatsPanelToggleStateRectTransform?.ToggleToPrimaryState();
        }
    }

    #endregion
}
