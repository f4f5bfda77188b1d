/*
 * Shows one voxel block's details in a single window: its rarity-tinted title, description, stat
 * rows, backpack quantity and limit, pip progress, a 3D preview and purchase buttons. Push stores
 * the record in currentGizmoStatsBlocksRecord and calls ProcessViewBasedOnGizmoStatsBlocksRecord,
 * which rebuilds the preview, stats and button callbacks and finally switches panel visibility by
 * the record's state. Purchases go through MarketplaceController; on success the inventory is
 * refreshed and, a few frames later, the view is rebuilt from the record through
 * RefreshOnServerResponse. The preview root is the one piece of scene state, and it is destroyed
 * before each rebuild and on Pop or a network error. Unlocking with pips is a chain: an unlock
 * request, then a server pip purchase whose yield decides whether success is reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Derives from SingleWindow, so other code reaches it through the static instance and shows or
/// hides it through the Push and Pop overrides below.
/// </summary>
public class InventoryGizmoStatsBlocksInfoMenuController : SingleWindow<InventoryGizmoStatsBlocksInfoMenuController>
{
    [SerializeField] private Image               backgroundImage                = default;
    [SerializeField] private UIMultiGradient uiMultiGradient = default;
    [SerializeField] private RectTransform        gizmoStatsBlocksParentPanel           = default;
    [SerializeField] private Vector3              gizmoStatsBlocksRotation              = new Vector3(0f, -90f, 0f);
    /// <summary>
    /// Uniform local scale given to the preview after its scale is reset, so it is absolute rather
    /// than multiplied onto an earlier value.
    /// </summary>
    [SerializeField] private float                gizmoStatsBlocksScale                 = 600f;        
    /// <summary>
    /// Set from the hidden check while the view is built, then set again by the state layout
    /// methods; because those run last, their value is the one that shows.
    /// </summary>
    [SerializeField] private Image                lockedImage                    = default;
    [SerializeField] private TextMeshProUGUI      gizmoStatsBlocksTitleHeaderText = default;
    [SerializeField] private TextMeshProUGUI      gizmoStatsBlocksTitleBodyText   = default;    
    [SerializeField] private TextMeshProUGUI      gizmoStatsBlocksFeaturesMessageText = default;
    [SerializeField] private TextMeshProUGUI      gizmoStatsBlocksDescriptionMessageText = default;
    [SerializeField] private Image                gizmoStatsBlocksImage               = default;
    /// <summary>
    /// Shows CrystalPriceText and starts the unlock-then-pip-purchase chain.
    /// </summary>
    [SerializeField] private InventorySlotPurchaseButton purchaseToUnlockAndOwnButton            = default;
    /// <summary>
    /// Shows UnlockPriceText and starts the credits purchase through a confirmation modal.
    /// </summary>
    [SerializeField] private InventorySlotPurchaseButton purchaseToOwnButton                     = default;
    
    // STATS & PROGRESS PANEL
    [SerializeField] private RectTransform gizmoStatsBlocksProgressPanel           = default;
    [SerializeField] private RectTransform gizmoStatsBlocksStatsPanel              = default;
    [SerializeField] private RectTransform gizmoStatsBlocksBuyMorePanel            = default;
    [SerializeField] private TextMeshProUGUI gizmoStatsBuyMoreLimitText            = default;
    [SerializeField] private TextMeshProUGUI gizmoStatsBuyMoreBackpackText         = default;
    [SerializeField] private Image           gizmoStatsBuyMoreBackpackImage        = default;
    /// <summary>
    /// Hidden by Push when the window opens as a reward, and shown again by Pop.
    /// </summary>
    [SerializeField] private InventorySlotPurchaseButton buyMoreGizmoStatsBlocksButton = default;
    [SerializeField] private InventorySlotPipView pipsView                         = default;
    /// <summary>
    /// AssetsOnly limits the inspector to project assets; this shader replaces every preview
    /// renderer's shader when the record is HIDDEN.
    /// </summary>
    [SerializeField, AssetsOnly] private Shader blackSilhouetteShader = default;
    [SerializeField, AssetsOnly] private InventoryGizmoStatElement inventoryGizmoStatElementPrefab = default;

    /// <summary>
    /// True after the owned layout flips the card to its back, false after the hidden or unlocked
    /// layouts.
    /// </summary>
    private bool _showingBack = false;

    // flip the back/front of menu 
    [SerializeField] private UnityEvent _onFlipToBack = default;
    [SerializeField] private UnityEvent _onFlipToFront = default;
    /// <summary>
    /// Raised when a pip purchase returns a yield above zero, and by the inspector test button.
    /// </summary>
    [SerializeField] private UnityEvent _onPurchaseSuccessful = default;

    /// <summary>
    /// Root of the 3D preview; CleanupGameObjects destroys it, and each rebuild runs that cleanup
    /// before making a new one.
    /// </summary>
    private GameObject gizmoStatsBlocksGameObject = null;
    /// <summary>
    /// Record currently shown; IsOwned, IsPurchasable and HasGizmoStats dereference it, so they
    /// need Push to have run first.
    /// </summary>
    private VoxelMetadata currentGizmoStatsBlocksRecord = null;
    /// <summary>
    /// Stat rows are instantiated only while this list is empty and are reused by index on every
    /// later rebuild.
    /// </summary>
    private List<InventoryGizmoStatElement> gizmoStatElements = new List<InventoryGizmoStatElement>();


    /// <summary>
    /// Odin Inspector draws this as a large button in the editor, firing the purchase-success event
    /// without a real purchase.
    /// </summary>
    [Button(ButtonSizes.Large)]
    private void TestOnPurchase()
    {
        _onPurchaseSuccessful.Invoke();
    }
    private GizmoDataCollection gizmoDataCollection => SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData;

    public bool IsUnlocked
    {
        // Owning the block, or an admin or builder login, counts as unlocked.
        get => IsOwned || LoginManager.isAdmin || LoginManager.isBuilder;
    }

    public bool UsesPipsToUnlock
    {
        // Uses the record's own bool conversion as a null check; a record with cards_required 0
        // does not use pips.
        get => currentGizmoStatsBlocksRecord && currentGizmoStatsBlocksRecord.cards_required > 0;
    }
    
    public bool HasPipsLeft
    {
        // For example cards 3 of cards_required 5 gives true, while 5 of 5 gives false and the
        // block can be bought.
        get => UsesPipsToUnlock && currentGizmoStatsBlocksRecord.cards < currentGizmoStatsBlocksRecord.cards_required;
    }
    
    public bool IsOwned
    {
        // A block with no SKU entry counts as owned, because there is nothing to sell for it;
        // builder logins also count as owned.
        get => currentGizmoStatsBlocksRecord.owned || !SkuData.BlockIdToSku.ContainsKey(currentGizmoStatsBlocksRecord.FriendlyId) || LoginManager.isBuilder;
    }
    
    public bool IsPurchasable
    {
        // Pips must be used up first, and builders never see the block as purchasable.
        get => currentGizmoStatsBlocksRecord.Group.IsPurchasable && !HasPipsLeft && !LoginManager.isBuilder;
    }

    public bool HasGizmoStats
    {
        get => gizmoDataCollection.HasStatblock(currentGizmoStatsBlocksRecord.voxelType);
    }

    /// <summary>
    /// The callbacks are captured in the button handlers; isReward hides the buy-more button for
    /// this showing only.
    /// </summary>
    public void Push (VoxelMetadata gizmoStatsBlocksRecord, bool isReward = false, Action onPurchase = null, Action onFailure = null)
    {
        if (gizmoStatsBlocksRecord == null)
        {
            Debug.LogError( "Tried to Open InventoryGizmoStatsBlocksInfoMenuController menu with a NULL (VoxelMetadata) GizmoStatsBlocksRecord!!!" );
            return;
        }

        // Stored before the view is built because the properties and later server callbacks read
        // this field.
        currentGizmoStatsBlocksRecord = gizmoStatsBlocksRecord;
        ProcessViewBasedOnGizmoStatsBlocksRecord( gizmoStatsBlocksRecord, onPurchase: onPurchase,onFailure: onFailure);
        
        Push();

        // Applied after Push so that the layout does not override it.
        if (buyMoreGizmoStatsBlocksButton != null & isReward)
            buyMoreGizmoStatsBlocksButton.SetActive(false);
        
    }

    /// <summary>
    /// Every caller here passes true; onPurchase and onFailure are not passed on, so the rebuilt
    /// buttons carry null callbacks from then on.
    /// </summary>
    private void RefreshOnServerResponse(VoxelMetadata gizmoStatsBlocksRecord, bool isPurchase)
    {
        CleanupGameObjects();
        currentGizmoStatsBlocksRecord = gizmoStatsBlocksRecord;
        ProcessViewBasedOnGizmoStatsBlocksRecord( gizmoStatsBlocksRecord, isPurchase);
    }

    private void ProcessViewBasedOnGizmoStatsBlocksRecord(VoxelMetadata gizmoStatsBlocksRecord, bool isPurchase=false, Action onPurchase = null, Action onFailure = null)
    {
        // NONE counts as hidden as well as HIDDEN.
        bool hidden = (gizmoStatsBlocksRecord.GizmoStatsBlockState.IsEqualToOneOfThese(GizmoStatsBlockState.HIDDEN, GizmoStatsBlockState.NONE));
        lockedImage.gameObject.SetActive( hidden );
     
        // Rarity data drives both the background gradient and the body text name and colour.
        InventorySlotColorData data = SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotColorData.GetData(gizmoStatsBlocksRecord.RarityColorType);
        uiMultiGradient.EffectGradient = data.InnerGradient;
        
        gizmoStatsBlocksTitleHeaderText.SetText( gizmoStatsBlocksRecord.label ); // label stores name of block 
        gizmoStatsBlocksTitleBodyText.SetText( data.TextName ); 
        gizmoStatsBlocksTitleBodyText.SetColor( data.BodyTextColor );

        string description = gizmoStatsBlocksRecord.GizmoStatsDescription;
        // Makes the description end with a period, so "Fast engine" becomes "Fast engine.".
        if (!description.EndsWith(".")) 
            description += ".";
        gizmoStatsBlocksDescriptionMessageText.SetText( description );

        // The limit text changes only when maxQty is above zero; maxQty 3 gives "Limit 3 Per
        // Gizmo" in white, while maxQty 0 leaves the previous text and turns the backpack icon and
        // count red.
        if (gizmoStatsBlocksRecord.maxQty > 0)
            gizmoStatsBuyMoreLimitText.SetText("Limit " + gizmoStatsBlocksRecord.maxQty + " Per Gizmo");
        Color limitColor = (gizmoStatsBlocksRecord.maxQty == 0 ? Color.red : Color.white);
        gizmoStatsBuyMoreBackpackImage.SetColor(limitColor);
        gizmoStatsBuyMoreBackpackText.SetColor(limitColor);
        
        // Count comes from the inventory cache by friendly id, shown as "x" plus the number, such
        // as "x2".
        int newQty = InventoryManager.GetGizmoBlockQty(gizmoStatsBlocksRecord.FriendlyId);
        gizmoStatsBuyMoreBackpackText.SetText("x" + newQty);
        
        // Removes the old preview before a new one is built under the same panel.
        CleanupGameObjects();
        SetupGizmoStatsBlockMesh ( gizmoStatsBlocksRecord );
        pipsView.UpdatePipView(gizmoStatsBlocksRecord);
        SetupGizmoStatElements( gizmoStatsBlocksRecord );
        SetupPurchaseButtons( gizmoStatsBlocksRecord, onPurchase, onFailure);
        // Runs last, so the state's panel and lock visibility override what was set above.
        ProcessViewBasedOnGizmoStatsBlocksRecordState( gizmoStatsBlocksRecord, isPurchase);
    }

    private void ProcessViewBasedOnGizmoStatsBlocksRecordState(VoxelMetadata gizmoStatsBlocksRecord, bool isPurchase)
    {
        
        GizmoStatsBlockState gizmoStatsState = gizmoStatsBlocksRecord.GizmoStatsBlockState;

        switch ( gizmoStatsState )
        {
            case GizmoStatsBlockState.UNLOCKED:
                EnableGizmoStatsUnlockedElements( true );
                break;

            case GizmoStatsBlockState.OWNED:
                EnableGizmoStatsOwnedElements( true, isPurchase);
                break;

            case GizmoStatsBlockState.NONE:
            // NONE, HIDDEN and any other value all get the hidden layout.
            case GizmoStatsBlockState.HIDDEN:
            default:
                EnableGizmoStatsHiddenElements( true );
                break;
        }
    }

    private void SetupPurchaseButtons( VoxelMetadata gizmoStatsBlocksRecord, Action onPurchase, Action onFailure)
    {
        // Clears all three buttons so that listeners bound for an earlier record are dropped
        // before the new record's handlers are bound.
        purchaseToUnlockAndOwnButton.ButtonEvent?.RemoveAllListeners();
        purchaseToOwnButton.ButtonEvent?.RemoveAllListeners();
        buyMoreGizmoStatsBlocksButton.ButtonEvent?.RemoveAllListeners();

        purchaseToOwnButton.UpdateButton(gizmoStatsBlocksRecord.UnlockPriceText, () => OnPurchaseToOwnButtonClicked( gizmoStatsBlocksRecord, onPurchase, onFailure));
        purchaseToUnlockAndOwnButton.UpdateButton(gizmoStatsBlocksRecord.CrystalPriceText, () => OnPurchaseToUnlockAndOwnButtonClicked( gizmoStatsBlocksRecord, onPurchase, onFailure));
        buyMoreGizmoStatsBlocksButton.UpdateButton("BUY MORE", () => OnBuyMoreButtonClicked( gizmoStatsBlocksRecord, onPurchase, onFailure));
    }

    /// <summary>
    /// Acts only when the block is not owned, has a SKU and still has pips left; when the unlock
    /// request succeeds it reports onPurchase, hides both purchase buttons and starts the pip
    /// purchase with no success callback.
    /// </summary>
    private void OnPurchaseToUnlockAndOwnButtonClicked( VoxelMetadata gizmoStatsBlocksRecord, Action onPurchase, Action onFailure)
    {
        if ( gizmoStatsBlocksRecord == null )
            return;

        string friendlyId = gizmoStatsBlocksRecord.FriendlyId;
        if ( !SkuData.BlockIdToSku.ContainsKey( friendlyId ) )
        {
            Debug.LogError( $"No Skudata for block with friendly id <{friendlyId}> !" );
            return;
        }
        
        if (!IsOwned && SkuData.BlockIdToSku.ContainsKey(gizmoStatsBlocksRecord.FriendlyId) && HasPipsLeft)
        {
            SingleMonoBehaviour<MarketplaceController>.instance.UnlockGizmoBlockRequest(
            gizmoStatsBlocksRecord, SkuData.BlockIdToSku[friendlyId],
                () =>
                {
                    onPurchase?.Invoke();
                    EnablePurchaseButtons(false);
                    PurchaseGizmoStatsBlockWithPips(gizmoStatsBlocksRecord, null, onFailure);
                });
        }
    }

    /// <summary>
    /// Proceeds only when the block is purchasable, priced in credits and affordable; a base price
    /// of 500 with 400 credits does nothing.
    /// </summary>
    private void OnPurchaseToOwnButtonClicked( VoxelMetadata gizmoStatsBlocksRecord, Action onPurchase, Action onFailure)
    {
        if ( gizmoStatsBlocksRecord == null )
            return;

        string friendlyId = gizmoStatsBlocksRecord.FriendlyId;
        
        if ( !SkuData.BlockIdToSku.ContainsKey( friendlyId ) )
        {
            Debug.LogError( $"No Skudata for block with friendly id <{friendlyId}> !" );
            return;
        }

        SkuData vsd = gizmoStatsBlocksRecord.VoxelSkuData;
        if (gizmoStatsBlocksRecord.IsPurchasable && vsd.Currency.key == MarketplaceController.Credits.key &&
            vsd.BasePrice <= LoginManager.player.credits)
        {
            // The confirmation modal's accept callback hides the purchase buttons and submits a
            // quantity-1 purchase.
            SingleMonoBehaviour<MarketplaceController>.instance?.OpenCurrencyPurchaseModal(
            true, gizmoStatsBlocksRecord.VoxelSkuData.BasePrice,
                () =>
                {
                    onPurchase?.Invoke();
                    EnablePurchaseButtons(false);
                    onFailure -= () => { SingleMonoBehaviour<MarketplaceController>.instance?.EnableCurrentActivePurchasableDisplayObjects(true); };
                    onFailure += () => { SingleMonoBehaviour<MarketplaceController>.instance?.EnableCurrentActivePurchasableDisplayObjects(true); };
                    
                    // Declining the purchase shows the marketplace's active display objects again,
                    // just as a failure does.
                    Action onNo = () => { SingleMonoBehaviour<MarketplaceController>.instance?.EnableCurrentActivePurchasableDisplayObjects(true); };
                    SingleMonoBehaviour<MarketplaceController>.instance?.SubmitPurchaseRequest(gizmoStatsBlocksRecord.VoxelSkuData, 1, () =>
                    {
                        // Refreshes inventory now and rebuilds this view five frames later from
                        // the same record.
                        OnUpdateGizmoStatsBlocksComplete(gizmoStatsBlocksRecord);
                        TRoutine.Start(WaitToRefreshOnServerResponseRoutine(gizmoStatsBlocksRecord));
                    }, null, onFailure, onNo);
                });
        }
    }
    
    /// <summary>
    /// Reports onPurchase, clears the catalog's purchase state and then refreshes, just as the
    /// credits purchase does.
    /// </summary>
    private void OnBuyMoreButtonClicked( VoxelMetadata gizmoStatsBlocksRecord, Action onPurchase, Action onFailure)
    {
        if ( gizmoStatsBlocksRecord == null )
            return;

        string friendlyId = gizmoStatsBlocksRecord.FriendlyId;
        if ( !SkuData.BlockIdToSku.ContainsKey( friendlyId ) )
        {
            Debug.LogError( $"No Skudata for block with friendly id <{friendlyId}> !" );
            return;
        }
        
        // purchase another with 0 for qty will increment qty count by 1
        SingleMonoBehaviour<MarketplaceController>.instance.ExpressPurchaseIntentWithCallback(SkuData.BlockIdToSku[friendlyId], 0,
            () =>
            {
                onPurchase?.Invoke();
                CatalogItemDisplay.SetPurchaseState(false);
                OnUpdateGizmoStatsBlocksComplete(gizmoStatsBlocksRecord);
                TRoutine.Start(WaitToRefreshOnServerResponseRoutine(gizmoStatsBlocksRecord));
            });
    }

    /// <summary>
    /// Waits five frames before rebuilding with isPurchase true.
    /// </summary>
    private IEnumerator WaitToRefreshOnServerResponseRoutine( VoxelMetadata gizmoStatsBlocksRecord )
    {
        yield return TRoutine.WaitFrames( 5 );
        RefreshOnServerResponse( gizmoStatsBlocksRecord, true );
    }

    /// <summary>
    /// Hidden while a purchase request is in flight and shown again when a pip purchase fails.
    /// </summary>
    private void EnablePurchaseButtons( bool enabled )
    {
        purchaseToUnlockAndOwnButton.SetActive( enabled );
        purchaseToOwnButton.SetActive( enabled );
    }

    /// <summary>
    /// Toggles the parent of the unlock button; Push shows it only while the inventory is open.
    /// </summary>
    private void EnablePurchasePanel( bool enabled)
    {
        purchaseToUnlockAndOwnButton?.transform?.parent?.SetActive(enabled);
    }

    /// <summary>
    /// Stats stay visible while the progress and buy-more panels are hidden; the card is flipped to
    /// its front.
    /// </summary>
    public void EnableGizmoStatsHiddenElements(bool enabled )
    {
        lockedImage.SetActive( enabled );
        gizmoStatsBlocksFeaturesMessageText.SetActive( enabled );
        
        gizmoStatsBlocksStatsPanel     .SetActive( true );        
        gizmoStatsBlocksProgressPanel  .SetActive( !enabled );
        gizmoStatsBlocksBuyMorePanel   .SetActive( !enabled );
        
        _showingBack = false;
        _onFlipToFront.Invoke();
        
    }
    
    /// <summary>
    /// Shows the pip progress and the unlock button, hides the credits button and buy-more, and
    /// clears the features text.
    /// </summary>
    public void EnableGizmoStatsUnlockedElements(bool enabled )
    {
        lockedImage.SetActive( enabled );
        gizmoStatsBlocksFeaturesMessageText.SetActive( !enabled );
        gizmoStatsBlocksFeaturesMessageText.SetText( "" );

        gizmoStatsBlocksStatsPanel     .SetActive( true );        
        gizmoStatsBlocksProgressPanel  .SetActive( enabled );
        purchaseToUnlockAndOwnButton   .SetActive( enabled );
        purchaseToOwnButton            .SetActive( false );
        gizmoStatsBlocksBuyMorePanel   .SetActive( !enabled );

        _showingBack = false;
        _onFlipToFront.Invoke();
        
    }
    
    /// <summary>
    /// Shows the credits button and the buy-more panel, hides progress and the unlock button, and
    /// flips the card to its back.
    /// </summary>
    public void EnableGizmoStatsOwnedElements(bool enabled, bool isPurchase)
    {
        lockedImage.SetActive( !enabled );
        gizmoStatsBlocksFeaturesMessageText.SetActive( enabled );

        gizmoStatsBlocksProgressPanel.SetActive(!enabled);
        gizmoStatsBlocksStatsPanel   .SetActive( true );        
        purchaseToUnlockAndOwnButton .SetActive( false );
        purchaseToOwnButton          .SetActive( enabled );
        gizmoStatsBlocksBuyMorePanel .SetActive( enabled ); 

        if (!isPurchase)
            gizmoStatsBlocksStatsPanel   .SetActive( enabled );
        
        _showingBack = true;
        _onFlipToBack.Invoke();
    }

    private Vector3 GetCenterPositionOfChildren ( GameObject parentObject )
    {
        Vector3 cVer  = Vector3.one; 

        return cVer;
    }

    private void SetupGizmoStatsBlockMeshes ( VoxelMetadata gizmoStatsBlocksRecord )
    {
        CleanupGameObjects();
        SetupGizmoStatsBlockMesh( gizmoStatsBlocksRecord );
    }
    
    /// <summary>
    /// Builds a named parent under the preview panel, attaches a BuildPaletteItem carrying the
    /// record, lets the record create its block, then resets and applies scale and Z offset.
    /// </summary>
    private void SetupGizmoStatsBlockMesh ( VoxelMetadata gizmoStatsBlocksRecord )
    {
        GameObject gameObject = gizmoStatsBlocksGameObject = new GameObject(gizmoStatsBlocksRecord.FriendlyId + "_Parent");
        gameObject.transform.SetParent(gizmoStatsBlocksParentPanel);

        // Turns the preview 15 degrees from its current Y angle.
        gameObject.transform.SetLocalEulerAngleY(gameObject.transform.localEulerAngles.y + -15f);
        
        var bpi = gameObject.AddComponentIfNull<BuildPaletteItem>();
        bpi.SetParent(gameObject.transform);
        bpi.SetVoxelMetadata(gizmoStatsBlocksRecord);

        GameObject block = gizmoStatsBlocksRecord.Create(bpi);
        
        // Scale and position are reset before they are set, so earlier transforms do not carry
        // over.
        bpi.transform.ResetLocalScale();
        bpi.transform.SetLocalScale(gizmoStatsBlocksScale);
        bpi.transform.ResetLocalPosition();
        bpi.transform.SetLocalPositionZ(gizmoStatsBlocksRecord.BuildToolPositionOffset.z);

        // Only HIDDEN gets the silhouette, not NONE, even though both show the lock.
        if(gizmoStatsBlocksRecord.GizmoStatsBlockState == GizmoStatsBlockState.HIDDEN)
            SetMeshesToBlackSilhouette(block);
    }

    /// <summary>
    /// Renderer.material gives each renderer its own material instance, so the shared material
    /// assets are left unchanged.
    /// </summary>
    private void SetMeshesToBlackSilhouette( GameObject parentGameObject )
    {
        Renderer[] renderers = parentGameObject.GetComponentsInChildren<Renderer>();
        renderers?.ForEach(item =>
                {
                    item.material.shader = blackSilhouetteShader;
                    item.material.color = Color.black;
                    // Some shaders expose the colour under MaterialProp.Color, so it is set there
                    // too when that property exists.
                    if (item.material.HasProperty(MaterialProp.Color))
                        item.material.SetColor(MaterialProp.Color, Color.black);
                }
        );
    }

    private void SetupGizmoStatElements( VoxelMetadata gizmoStatsBlocksRecord )
    {
        // Read once, so rows created in this pass are not treated as existing ones until the next
        // rebuild.
        bool isGizmoStatElementsEmpty       = gizmoStatElements.IsNullOrEmpty();
        bool isEngine = gizmoStatsBlocksRecord.VoxelCategories.Contains( VoxelCategories.Engine );
     
        // For passes the index, which selects the reused row for each stat.
        gizmoStatsBlocksRecord.AllInventoryGizmoStats?.For((i, item) =>
        {
            InventoryGizmoStatElement gizmoElement = null;
            if (isGizmoStatElementsEmpty)
            {
                gizmoElement = Instantiate(inventoryGizmoStatElementPrefab, gizmoStatsBlocksStatsPanel);
            }
            else
            {
                // Reuse relies on each record giving its stats in the same count and order as the
                // record that built the list.
                gizmoElement = gizmoStatElements[i];
            }

            // Casting truncates toward zero, so 12.9 shows as 12.
            var value = (int)item.Value;
            if (gizmoElement != null)
            {
                gizmoElement.UpdateGizmoStats(item.Key, value);
            }

            if (isGizmoStatElementsEmpty)
                gizmoStatElements.Add( gizmoElement );
            
            // Engines show Supported Weight in place of Might; every other category shows Might
            // and hides Supported Weight.
            if ( item.Key == "Might" )
                gizmoElement.gameObject.SetActive( !isEngine );
                
            if ( item.Key == "Supported Weight" )
                gizmoElement.gameObject.SetActive( isEngine );
                
        });

        // Restart replaces any layout pass still running for an earlier rebuild.
        rebuildLayoutGroupTRoutine = rebuildLayoutGroupTRoutine.Restart(ForceUpdateLayoutRoutine());
    }

    //some kind of bug causing one of the vertical layout groups to be off
    private IEnumerator ForceUpdateLayoutRoutine()
    {
        if (gizmoStatsBlocksStatsPanel != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(gizmoStatsBlocksStatsPanel);
            yield return null;
            var vlg = gizmoStatsBlocksStatsPanel.GetComponent<VerticalLayoutGroup>();
            if (vlg != null)
                vlg.enabled = false;
            yield return null;
            if (vlg != null)
                vlg.enabled = true;
        }
    }

    private void CleanupGameObjects ()
    {
        // DestroyImmediate removes the object at once, so a preview built in the same frame never
        // sits beside the old one.
        if ( gizmoStatsBlocksGameObject != null) GameObject.DestroyImmediate( gizmoStatsBlocksGameObject );
    }

    private void EnableGameObjectMeshes( bool enabled )
    {
        // Hides the preview without destroying it, for use while a modal is open.
        if ( gizmoStatsBlocksGameObject != null ) gizmoStatsBlocksGameObject.SetActive( enabled );
    } 
    
    /// <summary>
    /// Restart replaces a pip purchase still running with a new one.
    /// </summary>
    private TRoutine purchaseGizmoStatsBlocksTRoutine = TRoutine.Null;    
    
    private void PurchaseGizmoStatsBlockWithPips(VoxelMetadata gizmoStatsBlocksRecord, Action onSuccess, Action onFailure)
    {
        purchaseGizmoStatsBlocksTRoutine = purchaseGizmoStatsBlocksTRoutine.Restart(PurchaseGizmoStatsBlockWithPipsRoutine(gizmoStatsBlocksRecord, onSuccess, onFailure));
    }
    
    private TRoutine rebuildLayoutGroupTRoutine = TRoutine.Null; 
    
    private IEnumerator PurchaseGizmoStatsBlockWithPipsRoutine(VoxelMetadata gizmoStatsBlocksRecord, Action onSuccess, Action onFailure)
    {
        // The success handler calls onSuccess before processing the response, and the failure
        // handler calls onFailure before logging and restoring the view.
        yield return u.Server.PostPurchaseGizmoBlockWithPips(gizmoStatsBlocksRecord.FriendlyId, response => {
            onSuccess?.Invoke();
            OnPostPurchaseGizmoStatsBlockWithPipsSucceeded(response);
        }, errorMap => 
        {
            onFailure?.Invoke();
            OnPostPurchaseGizmoStatsBlockWithPipsFailed(errorMap);
        });
        // Waits two frames after the server call finishes before the routine ends.
        yield return TRoutine.WaitFrames( 2 );
    }

    /// <summary>
    /// Refreshes marketplace state; when a record is passed it also updates inventory type None,
    /// and while this window is shown it reloads gizmo inventory and rebuilds the view when that
    /// finishes.
    /// </summary>
    private void OnUpdateGizmoStatsBlocksComplete(VoxelMetadata gizmoStatsBlocksRecord = null)
    {
        SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
        if (gizmoStatsBlocksRecord != null)
            InventoryManager.UpdateInventory(InventoryType.None, true);
        if ( isPushed || gameObject.activeSelf )
        {
            InventoryManager.UpdateInventory(InventoryType.GizmoStatsBlocks, true, OnInventoryGizmoStatsBlocksCacheUpdated);
        }
    }

    private void OnInventoryGizmoStatsBlocksCacheUpdated()
    {
        if ( currentGizmoStatsBlocksRecord != null )
        {
            // Looks the record up again by friendly id so that the view shows the refreshed cache.
            VoxelMetadata gizmoStatsBlocksRecord = InventoryManager.GetGizmoBlockByFriendlyId( currentGizmoStatsBlocksRecord.FriendlyId );
            if ( gizmoStatsBlocksRecord != null )
                RefreshOnServerResponse( gizmoStatsBlocksRecord, true );
        }
    }
    
    private void OnPostPurchaseGizmoStatsBlockWithPipsSucceeded( BlockPipPurchaseResponse response )
    {
        // Only a yield above zero counts as success; a response with zero yield leaves the buttons
        // hidden.
        if ( response.@yield.IsGreaterThanZero() )
        {
            _onPurchaseSuccessful.Invoke();
            CatalogItemDisplay.SetPurchaseState(false);
            // The inventory callback and the five-frame routine can both rebuild the view, so it
            // may be rebuilt twice.
            InventoryManager.UpdateInventory(InventoryType.GizmoStatsBlocks, true, () => OnUpdateGizmoStatsBlocksComplete() );
            TRoutine.Start(WaitToRefreshOnServerResponseRoutine(currentGizmoStatsBlocksRecord));
        }
    }

    private void OnPostPurchaseGizmoStatsBlockWithPipsFailed( ErrorMap error )
    {
        // Each error entry is logged as a key and value pair.
        if ( error != null ) 
            error.ForEach( e => Debug.LogError( e.Key + ", " + e.Value ) );
        
        if ( currentGizmoStatsBlocksRecord != null )
        {
            VoxelMetadata gizmoStatsBlocksRecord = InventoryManager.GetGizmoBlockByFriendlyId( currentGizmoStatsBlocksRecord.FriendlyId );
            if ( gizmoStatsBlocksRecord != null )
                RefreshOnServerResponse( gizmoStatsBlocksRecord, true );
        }
        // Buttons come back after the rebuild so that a failed purchase can be tried again.
        EnablePurchaseButtons( true );
    }

    public override void Push(bool isModal = false)
    {
        // The orthographic UI mode stays on while the window is open and is turned off in Pop and
        // OnNetworkError.
        UIManager.SetOrthographic( true );
        PushAsMultiWindow(InventoryManager.InventoryIsOpen);
        // Purchase controls are shown only while the inventory menu is open.
        EnablePurchasePanel(InventoryManager.InventoryIsOpen);
    }

    public override void Pop()
    {
        // Inventory alerts are updated before the window closes and the preview is destroyed.
        SingleWindow<InventoryMenuController>.instance?.UpdateNewAlerts();
        
        CleanupGameObjects();

        UIManager.SetOrthographic( false );
        PopAsMultiWindow(InventoryManager.InventoryIsOpen);
        if (InventoryManager.InventoryIsOpen)
        {
            // Shows the inventory menu's own block objects again once this window is gone.
            SingleWindow<InventoryMenuController>.instance?.EnableGizmoStatsBlocksGameObjects(true);
        }
        if (buyMoreGizmoStatsBlocksButton != null && !buyMoreGizmoStatsBlocksButton.gameObject.activeSelf)
            buyMoreGizmoStatsBlocksButton.SetActive(true);// if display is setup with a 'not owned' record ~ reward state, then button is disabled in push !
    }
    
    public override void OnEscapeBack()
    {
        // Escape closes the window the same way Pop does.
        Pop();
    }

    public override void OnNetworkError()
    {
        // Removes the preview and leaves orthographic mode before the base network error handling
        // runs.
        CleanupGameObjects();
        UIManager.SetOrthographic( false );
        base.OnNetworkError();
    }

    private void PopInventoryMenu()
    {
        // Pops the inventory menu only if it is currently pushed.
        if (SingleWindow<InventoryMenuController>.instance.isPushed)
        {
            SingleWindow<InventoryMenuController>.instance.Pop();
        }
    }

    public override void OnModalWindow(bool modalOpened = true)
    {
        // The preview is hidden while a modal is open and shown again when it closes.
        EnableGameObjectMeshes( !modalOpened );
    }
}
