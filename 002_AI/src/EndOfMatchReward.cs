/*
 * Drives one reward tile on the end-of-match screen. Each Populate method fills the shared _data
 * state and the visuals, then raises onStartIntro. When UE_IntroComplete runs, StartCountUp either
 * shows the tile's progress pips one after another or starts a number count-up that Update
 * advances every frame. Each pip reports back through ProgressElementShown, which shows the next
 * pip or raises the completion events. After a rewarded ad, AdCallbackComplete either adds the
 * bonus and replays the count-up, or starts a rental timer.
 */
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using NUnit.Framework;
using Daldatec.Catalog;
using Sirenix.OdinInspector;
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using u;

public class EndOfMatchReward : MonoBehaviour
{
    /// <summary>
    /// Scene references and the runtime list of progress pips. The other methods reach all their UI
    /// through this object.
    /// </summary>
    [SerializeField] private Components _components;
    /// <summary>
    /// State shared by every method. It is rewritten by whichever Populate method ran last.
    /// </summary>
    [SerializeField] private Data _data;
    [SerializeField] private Prefabs _prefabs;

    /// <summary>
    /// 3D block model made by VoxelMetadata.Create under BuildPaletteItem. It is destroyed before
    /// any replacement, so at most one model exists at a time.
    /// </summary>
    private GameObject previewBlock;

    [SerializeField] private Events _events;

    /// <summary>
    /// Calls GetComponent on every access. It is null when this object has no BuildPaletteItem, and
    /// then no block preview is built.
    /// </summary>
    public BuildPaletteItem     BuildPaletteItem    { get { return GetComponent <BuildPaletteItem> (); } }
    /// <summary>
    /// Read by EndOfMatchRewardsManager when it opens the rental gadget info menu.
    /// </summary>
    public GadgetRecord         RentalGadget        { get { return _data.rentalGadget; } }
    public AvatarItemData[]     RentalOutfit        { get { return _data.rentalOutfit; } }

    // LIFECYCLE

    private void Update()
    {
        // Runs every frame, but UpdateRewardCountText returns at once unless a count-up is in
        // progress.
        UpdateRewardCountText();
    }

    // EVENTS

    public void UE_IntroComplete()
    {
        // Both display paths start only after the intro has finished, so the numbers and pips
        // appear once the tile is in place.
        StartCountUp();
    }

    /// <summary>
    /// Does nothing for a substitute tile. The price label shows the unlock price of the gadget,
    /// or of the block for a block reward.
    /// </summary>
    public void UE_ShowRewardDetails()
    {
        if (_data.showSubstitute)
        {
            return;
        }

        if(_data.gadgetRecord != null)
        {
            // A gadget takes precedence: when both a gadget and a block are set, only the gadget
            // menu opens.
            SingleWindow<InventoryGadgetInfoMenuController>.instance.Push (_data.gadgetRecord, null, null);
        }
        else if(_data.voxelMetadata != null)
        {
            SingleWindow<InventoryGizmoStatsBlocksInfoMenuController>.instance.Push (_data.voxelMetadata, true, null, null);            
        }

        if (_components.purchasePrice != null)
        {
            _components.purchasePrice.text = _data.gadgetRecord != null ? _data.gadgetRecord.UnlockPriceText : _data.voxelMetadata.UnlockPriceText;
        }
    }

    /// <summary>
    /// The timer label and the ad button are set independently. The button appears only when show
    /// is true and AdManager.adsAllowed is also true.
    /// </summary>
    internal void ShowClaimAdBonusButton(bool show, bool showAdTimer = false)
    {
        if (_components.adTimerLabel != null)
        {
            _components.adTimerLabel.gameObject.SetActive(showAdTimer);
        }

        if(_components.adButton != null)
        {
            Debug.LogError ($"EndOfMatchReward::ShowClaim -- _components.adButton.SetActive, AdManager.adsAllowed: {AdManager.adsAllowed}, show: {show}");
            _components.adButton.SetActive(AdManager.adsAllowed && show);
        }        
    }

    internal void PopulateSubstitute(Sprite sprite, int count)
    {
        // Fills the companion substitute tile as a plain reward with no ad bonus. StartCountUp
        // activates that tile later.
        _components.progressSubstitute.PopulateAsReward (sprite, count, 0);
    }

    internal void PopulateAsReward(Sprite sprite, int count, int adRewards)
    {
        // The count is stored for the count-up. adReward is added to it only when a CreditBonus ad
        // completes.
        _data.count = count;
        _data.adReward = adRewards;

        if (_components.countText != null)
        {
            // The text is reset to "0" so the count-up animation starts from zero rather than from
            // a previous value.
            _components.countText.text = "0";
        }

        if (sprite != null)
        {
            _components.rewardImage.sprite = sprite;
        }

        if (_components.adButtonLabel != null)
        {
            _components.adButtonLabel.text = $"CLAIM +{LoginManager.settingsRecord.matchEndAdRewardPercentage}% BONUS";
        }

        SingleMonoBehaviour <MarketplaceController> .instance.RefreshAfterClaim ();

        // Starts the intro. Its completion leads back to UE_IntroComplete.
        _events.onStartIntro.Invoke ();
    }

    internal void PopulateAsBlockReward(VoxelMetadata metaData, int count, int adRewards)
    {
        _data.count = count;
        _data.adReward = adRewards;

        if (_components.countText != null)
        {
            _components.countText.text = "0";
        }

        if (metaData != null && BuildPaletteItem != null)
        {
            // The previous model is removed first, so repeated populates do not stack block
            // models.
            if (previewBlock != null)
            {
                DestroyImmediate(previewBlock);
            }

            previewBlock = metaData.Create (BuildPaletteItem);
        }

        if (_components.adButtonLabel != null)
        {
            _components.adButtonLabel.text = $"CLAIM +{LoginManager.settingsRecord.matchEndAdRewardPercentage}% BONUS";
        }

        SingleMonoBehaviour <MarketplaceController> .instance.RefreshAfterClaim ();

        _events.onStartIntro.Invoke ();
    }
    
    public void DummyReward()
    {
        // Waits one second, then activates the tile and plays its intro.
        TRoutine.Start (DelayedDummyRewardAnim(), true);
    }

    private IEnumerator DelayedDummyRewardAnim()
    {
        yield return new WaitForSeconds (1f);
        this.gameObject.SetActive (true);

        _events.onStartIntro.Invoke ();
    }

    /// POPULATE
    ///

    internal void PopulateAsProgressive(Sprite sprite, int count, int countMax, bool showSubstitute, string friendlyId)
    {
        // PERSIST DATA

        _data.friendlyId        = friendlyId;
        _data.voxelMetadata     = null;
        // The gadget is looked up by friendlyId. Its ColorData then colors the rarity graphics,
        // the border and the pips.
        _data.gadgetRecord      = InventoryManager.GetGadgetRecordByFriendlyId (_data.friendlyId);

        // SET REWARD IMAGE

        _components.rewardImage.gameObject.SetActive(true);

        if (sprite != null)
        {
            _components.rewardImage.sprite = sprite;
        }
        // Any block model left by an earlier block reward is removed, so a gadget tile shows only
        // its sprite.
        if (previewBlock != null)
        {
            DestroyImmediate (previewBlock);
        }

        // COLOR RARITY GRAPHICS

        SetRarityGraphicColors (_data.gadgetRecord.ColorData.BorderColor);

        // COLOR BORDER

        _components.borderGraphic.color = _data.gadgetRecord.ColorData.BorderColor;

        // SET STATE

        _data.shownElements     = 0;
        _data.isProgress        = true;
        _data.count             = count;
        _data.countMax          = countMax;
        // showSubstitute also makes StartCountUp show every pip at once and activate the
        // substitute tile.
        _data.showSubstitute    = showSubstitute;

        // CREATE PROGRESS ELEMENTS

        CreateProgressElements (showSubstitute ? countMax : count, countMax);

        _events.onStartIntro.Invoke();
    }

    internal void PopulateAsBlockProgressive(VoxelMetadata metaData, int count, int countMax, bool showSubstitute, string friendlyId)
    {
        // PERSIST DATA

        _data.friendlyId        = friendlyId;
        // gadgetRecord is cleared so that CreateProgressElements and UE_ShowRewardDetails use the
        // block's data.
        _data.voxelMetadata     = metaData;
        _data.gadgetRecord      = null;

        // NO REWARD IMAGE

        _components.rewardImage.gameObject.SetActive (false);

        // SET MODEL

        if (metaData != null && BuildPaletteItem != null)
        {
            if (previewBlock != null)
            {
                DestroyImmediate (previewBlock);
            }

            previewBlock = metaData.Create (BuildPaletteItem);
        }        

        // COLOR RARITY GRAPHICS

        SetRarityGraphicColors (_data.voxelMetadata.ColorData.BorderColor);

        // COLOR BORDER

        _components.borderGraphic.color = _data.voxelMetadata.ColorData.BorderColor;

        // SET STATE

        _data.shownElements     = 0;
        _data.isProgress        = true;
        _data.count             = count;
        _data.countMax          = countMax;
        _data.showSubstitute    = showSubstitute;

        // ANALYTICS

        if(count >= countMax)
        {
            // Logged when this reward brings the block's pips up to or past its requirement. For
            // example, 4 pips out of 4 logs the event, and 3 out of 4 does not.
            UGen.GALogEvent ("GizmoBlocksUnlocked", AnalyticsEventFlags.None);
        }

        // CREATE PROGRESS ELEMENTS

        CreateProgressElements (showSubstitute ? countMax : count, countMax);

        _events.onStartIntro.Invoke();
    }

    internal void PopulateAsRental(GadgetRecord gadget, Sprite sprite, int count)
    {
        Debug.LogError ($"=== Set Rental Gadget: Existing: {_data.rentalGadget}, new: {gadget}");
        // A non-null rentalGadget makes UpdateRewardCountText skip this tile, so the instruction
        // text set below is never overwritten by a number.
        _data.rentalGadget        = gadget;
        _data.count               = count;

        if (_components.countText != null)
        {
            _components.countText.gameObject.SetActive (true);
            _components.countText.SetText ("Watch a 30 second video to try this \nGadget for 10 minutes!");
        }

        // SET REWARD IMAGE

        _components.rewardImage.gameObject.SetActive(true);

        // The avatar paperdolls belong to the outfit rental. They are hidden here so a gadget
        // rental shows only the sprite.
        _components.playerAvatar?.gameObject.SetActive(false);
        _components.playerAvatarFemale?.gameObject.SetActive(false);

        if (sprite != null)
        {
            _components.rewardImage.sprite = sprite;
        }

        if (_components.adButtonLabel != null)
        {
            _components.adButtonLabel.SetText ("Claim Trial Gadget");
        }

        SingleMonoBehaviour <MarketplaceController> .instance.RefreshAfterClaim ();

        _events.onStartIntro.Invoke ();
    }

    internal void PopulateAsRental(AvatarItemLookupData[] avatarItemLookups, int count)
    {
        // The lookups are resolved into item data for rental storage. The raw lookups are still
        // used below to dress the paperdoll.
        AvatarItemData[] avatarItems = AvatarItemManager.GetDataFromLookups(avatarItemLookups);
        Debug.LogError ($"=== Set Rental Outfit: Existing: {_data.rentalOutfit}, new: {avatarItems}");
        // A non-null rentalOutfit also stops the count-up, keeping the instruction text on screen.
        _data.rentalOutfit        = avatarItems;
        _data.count               = count;

        if (_components.countText != null)
        {
            _components.countText.gameObject.SetActive (true);
            _components.countText.SetText (
                "Watch a 30 second video to wear this \nOutfit for 10 minutes!");
        }

        // NO REWARD IMAGE

        _components.rewardImage.gameObject.SetActive (false);

        // SHOW AVATAR

        UpdatePaperdoll (avatarItemLookups);

        // LABEL

        if (_components.adButtonLabel != null)
        {
            _components.adButtonLabel.SetText ("Claim Trial Outfit");
        }

        SingleMonoBehaviour <MarketplaceController> .instance.RefreshAfterClaim ();

        _events.onStartIntro.Invoke ();
    }

    

    // LERP

    private void StartCountUp()
    {
        // LERP PROGRESS ELEMENT

        if (_components.progressElements != null &&
            _components.progressElements.Count > 0)
        {
            // Without a substitute, only the first pip is shown. Each later pip is shown from
            // ProgressElementShown once the one before it reports completion.
            if (!_data.showSubstitute)
            {
                _components.progressElements[0].Show ();
            }
            else
            {
                // With a substitute, every pip is shown at once. Each one still calls
                // ProgressElementShown when it finishes.
                foreach (EndOfMatchRewardProgressElement progressElement in
                    _components.progressElements)
                {
                    progressElement.Show ();
                }

                _events.onShowSubstitute.Invoke ();

                if (_components.progressSubstitute != null)
                {
                    _components.progressSubstitute.gameObject.SetActive (true);
                    // The substitute tile's intro is started directly instead of waiting for its
                    // own intro event.
                    _components.progressSubstitute.UE_IntroComplete ();
                }
            }
        }

        // LERP TEXT

        else
        {
            // Tiles with no pips, such as credits or XP, animate their number instead. Resetting
            // the ratio replays the count-up from 0 each time.
            _data.countLerpRatio    = 0f;
            _data.isLerpingCount    = true;
        }
    }

    private void UpdateRewardCountText()
    {
        // Rental tiles never count up, because their count text holds instructions.
        if (!_data.isLerpingCount || (_data.rentalGadget != null || _data.rentalOutfit != null))
        {
            return;
        }

        // countLerpRate is the fraction of the distance covered per second. For example, a rate of
        // 0.5 finishes in 2 seconds.
        _data.countLerpRatio += Time.deltaTime * _data.countLerpRate;
        // Mathf.Lerp clamps its ratio to the range 0 to 1. For example, with count 100, a ratio of
        // 0.25 gives 25, and any ratio of 1 or more gives exactly 100. That exact value is what
        // lets the equality check below end the animation.
        float val = Mathf.Lerp (0, _data.count, _data.countLerpRatio);

        if (_components.countText != null)
        {
            _components.countText.text = Mathf.RoundToInt (val).ToString ();

        }

        if (val == _data.count)
        {
            _data.isLerpingCount    = false;
        }
    }

    /// <summary>
    /// Called by each pip as it finishes showing. shownElements counts those completions.
    /// </summary>
    internal void ProgressElementShown()
    {
        _data.shownElements++;
        // Once as many pips have shown as the maximum, the reward is complete. For example, with
        // count 5 and countMax 5, the fifth completion raises onRewardAvailable and
        // onProgressComplete. A substitute tile never takes this branch.
        if (_data.shownElements == _data.countMax && !_data.showSubstitute)
        {
            _events.onRewardAvailable.Invoke();
            _events.onProgressComplete.Invoke();
            return;
        }
        // A partial reward ends after its last reached pip. For example, with count 3 and countMax
        // 5, the third completion raises onProgressComplete. With a substitute, every completion
        // raises it.
        if (_data.showSubstitute || 
            _data.shownElements == _data.count)
        {
            _events.onProgressComplete.Invoke();
            return;
        }
        // Shows the next pip. shownElements is now the index of the first pip not yet shown.
        _components.progressElements[_data.shownElements].Show();
    }

    // PROGRESS ELEMENTS

    private void CreateProgressElements(int reachedCount, int count)
    {
        // Pips from a previous populate are destroyed first, so the row always has exactly count
        // pips.
        ClearProgressElements();

        for (int i = 0; i < count; i++)
        {
            EndOfMatchRewardProgressElement progressElement = CreateProgressElement();
            _components.progressElements.Add (progressElement);

            // The pip color comes from the gadget if there is one, otherwise from the block. If
            // neither is set, it falls back to the Common slot color from DataCollectionManager.
            InventorySlotColorData colorData =
                _data.gadgetRecord != null ? _data.gadgetRecord.ColorData :
                _data.voxelMetadata != null ? _data.voxelMetadata.ColorData :
                    SingleMonoBehaviour <DataCollectionManager> .instance?.InventorySlotColorData.GetData (
                        InventorySlotColorType.Common);
            // Pips with an index below reachedCount are marked reached. For example, reachedCount
            // 3 with count 5 fills indices 0 to 2 and leaves 3 and 4 empty.
            progressElement.Populate (i < reachedCount, this, colorData.InnerGradientDarkColor);
        }
    }

    private void ClearProgressElements()
    {
        if (_components.progressElements.Count < 0)
        {
            return;
        }

        foreach (EndOfMatchRewardProgressElement progressElement in _components.progressElements)
        {
            // Destroy is deferred to the end of the frame. The list is cleared right away, so new
            // pips can be added in the same call.
            Destroy (progressElement.gameObject);
        }

        _components.progressElements.Clear ();
    }

    private EndOfMatchRewardProgressElement CreateProgressElement()
    {
        // Passing false for worldPositionStays lets the new pip take its layout from the container
        // rather than keep its prefab's world position.
        GameObject progress = Instantiate (
            _prefabs.unlockProgressElement.gameObject,
            _components.progressElementContainer,
            false);

        return progress.GetComponent <EndOfMatchRewardProgressElement> ();
    }

    /// GRAPHICS
    ///

    private void SetRarityGraphicColors(Color color)
    {
        foreach (Graphic graphic in _components.rarityColoredGraphics)
        {
            graphic.color = color;
        }
    }

    // AVATAR PAPERDOLL

    private void UpdatePaperdoll(AvatarItemLookupData[] itemSet)
    {
        // A body-type value of 1 in the stored appearance selects the male paperdoll. Any other
        // value selects the female one.
        bool maleAvatar = LoginManager.appearance[AvatarOutfitData.bodyTypeOffset] == 1;
        // Both paperdolls are hidden first, so only the chosen one is visible.
        _components.playerAvatar.gameObject.SetActive (false);
        _components.playerAvatarFemale.gameObject.SetActive (false);
        PaperdollBody targetPaperdoll = maleAvatar ? _components.playerAvatar : _components.playerAvatarFemale;
        targetPaperdoll.gameObject.SetActive (true);
        targetPaperdoll.UpdateValues ();
        for (int i = 0; i < itemSet.Length; i++)
        {
            // Each outfit piece is loaded with its mesh data and applied to its part category. A
            // later piece in the same category replaces an earlier one.
            AvatarItemData data = AvatarItemManager.GetItemWithMeshData(itemSet[i].FriendlyId);
            targetPaperdoll.SetValues (itemSet[i].PartCategory, data);
        }
        // If no SalonController instance exists, the hair dye passed is null.
        targetPaperdoll.SetHairDye (SingleMonoBehaviourAuto <SalonController> .instance?.GetHairDye ());
    }

    // RENTAL

    internal void AdCallbackComplete(AdManager.AdRewardType rewardType)
    {
        // The ad button is hidden whatever the reward type, so the bonus cannot be claimed twice
        // from this tile.
        _components.adButton.SetActive(false);
        if (rewardType == AdManager.AdRewardType.CreditBonus)
        {
            // For example, a count of 100 with an adReward of 50 becomes 150. The count-up then
            // replays from 0 to 150.
            _data.count += _data.adReward;
            StartCountUp();
        }
        else if (rewardType == AdManager.AdRewardType.GadgetRental)
        {
            Debug.LogError ($"=== Use Rental Gadget: {_data.rentalGadget}");
            // The whole _data object is passed, which carries the rentalGadget set by
            // PopulateAsRental.
            SingleMonoBehaviour <AdManager> .instance.TryStartRentalTimer (rewardType, _data);
            // From here on, AdManager's timer updates arrive through SetRentalTimerText.
            SingleMonoBehaviour <AdManager>.instance.SubscribeAdTimerUpdate(SetRentalTimerText);
            // The instruction text is swapped for the live countdown label.
            _components.countText.gameObject.SetActive (false);
            _components.adButton.SetActive(false);
            _components.adTimerLabel.gameObject.SetActive (true);
        }
        else if (rewardType == AdManager.AdRewardType.OutfitRental)
        {
            Debug.LogError ($"=== Use Rental Outfit: {_data.rentalOutfit}");
            SingleMonoBehaviour <AdManager> .instance.TryStartRentalTimer (rewardType, _data);
            SingleMonoBehaviour <AdManager>.instance.SubscribeAdTimerUpdate(SetRentalTimerText);
            _components.countText.gameObject.SetActive (false);
            _components.adButton.SetActive(false);
            _components.adTimerLabel.gameObject.SetActive (true);
        }
        SingleMonoBehaviour <MarketplaceController> .instance.RefreshAfterClaim ();
    }

    private void SetRentalTimerText(string t)
    {
        // Appends " Remaining" to whatever time string AdManager supplies.
        _components.adTimerLabel.SetText (t + " Remaining");
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI   countText;
        [SerializeField] internal Image             rewardImage;
        [SerializeField] internal RectTransform     progressElementContainer;
        [SerializeField] internal Graphic[]         rarityColoredGraphics;
        [SerializeField] internal Graphic           borderGraphic;
        [SerializeField] internal TextMeshProUGUI   purchasePrice;
        [SerializeField] internal TextMeshProUGUI   adButtonLabel;
        [SerializeField] internal TextMeshProUGUI   adTimerLabel;
        [SerializeField] internal GameObject        adButton;
        [SerializeField] internal EndOfMatchReward  progressSubstitute;
        [SerializeField] internal PaperdollBody     playerAvatarFemale;
        [SerializeField] internal PaperdollBody     playerAvatar;

        /// <summary>
        /// This list has no SerializeField attribute, so it is filled only at runtime by
        /// CreateProgressElements.
        /// </summary>
        internal List<EndOfMatchRewardProgressElement> progressElements = 
            new List<EndOfMatchRewardProgressElement>();
    }

    [System.Serializable]
    public class Data
    {
        /// <summary>
        /// countLerpRate is the only field set in the Inspector. Every other field is filled at
        /// runtime by the Populate methods and the count-up.
        /// </summary>
        internal bool           isProgress;
        internal int            shownElements;
        internal int            count;
        internal int            countMax;
        internal int            adReward;
        internal GadgetRecord   rentalGadget;
        internal AvatarItemData[] rentalOutfit;
        [SerializeField] internal float countLerpRate;
        internal float          countLerpRatio;
        internal bool           isLerpingCount;
        internal bool           showSubstitute;
        internal string         friendlyId;
        internal GadgetRecord   gadgetRecord;
        internal VoxelMetadata  voxelMetadata;
    }

    [System.Serializable]
    private class Prefabs
    {
        [SerializeField] internal EndOfMatchRewardProgressElement unlockProgressElement;
    }

    [System.Serializable] private class Events
    {
        /// <summary>
        /// onStartIntro is raised by every Populate method and by DummyReward. onShowSubstitute is
        /// raised only on the substitute path of StartCountUp.
        /// </summary>
        [SerializeField] internal UnityEvent onStartIntro;
        [SerializeField] internal UnityEvent onShowSubstitute;
        [SerializeField] internal UnityEvent onProgressComplete;
        [SerializeField] internal UnityEvent onRewardAvailable;
    }
}
