/*
 * Window that fills the end-of-match reward tiles from the server's MatchRewardsRecord. It also
 * handles the rewarded-ad claim buttons and the exit actions. Display routes each reward by its
 * kind string to the matching tile, then chooses between an ad credit bonus and a gadget or outfit
 * rental. The chosen adRewardType is stored so the ad-completion callbacks from UE_BonusClaim and
 * UE_RentalClaim can tell the tiles what was earned. The static XP table is built separately by
 * SetXpReward.
 */
using System.Collections.Generic;
using System.Linq;
using Daldatec.Catalog;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndOfMatchRewardsManager : SingleWindow <EndOfMatchRewardsManager>
{
    [SerializeField] private Components _components;
    /// <summary>
    /// Indexed by level and never decreasing. It is built by SetXpReward.
    /// </summary>
    public static int[] xpRewards;
    /// <summary>
    /// Set by Display and read later by the ad-completion callbacks.
    /// </summary>
    private AdManager.AdRewardType adRewardType = AdManager.AdRewardType.None;

    internal PackageYield[] rewards;

    // API

    public int GetXpByLevel(int level)
    {
        // If the table was never built, a fixed 10 XP is returned.
        if (xpRewards == null)
        {
            Debug.LogError ("XP rewards not set!");
            return 10;
        }

        // Levels past the end of the table use the last entry. For example, with 4 entries, level
        // 9 reads index 3.
        if (level > xpRewards.Length - 1)
        {
            level = xpRewards.Length - 1;
        }

        return xpRewards[level];
    }

    /// <summary>
    /// The array is sized to the highest key plus one. Keys missing from the dictionary start at 0.
    /// An empty dictionary makes LINQ's Last() throw InvalidOperationException.
    /// </summary>
    public static void SetXpReward(SortedDictionary <int, StaticRewardRecord> _xpRewards)
    {
        int last = _xpRewards.Last().Key;
        xpRewards = new int[last + 1];
        foreach (KeyValuePair <int, StaticRewardRecord> kvp in _xpRewards)
        {
            xpRewards[kvp.Key]  = kvp.Value.xp;
        }

        // Each entry that is not higher than the running maximum is replaced by that maximum, so
        // the table never decreases. For example, 0, 10, 5, 30 becomes 0, 10, 10, 30.
        last = xpRewards[0];
        for (int i = 1; i < xpRewards.Length; i++)
        {
            if (xpRewards[i] > last)
            {
                last = xpRewards[i];
            }
            else
            {
                xpRewards[i]    = last;
            }
        }
    }

    // ACTIONS

    public override void Pop()
    {
        base.Pop ();
        SingleMonoBehaviour <MarketplaceController> .instance.RefreshAfterClaim ();
    }
    
    // ESCAPE BACK

    public override void OnEscapeBack()
    {
        SingleWindow <PostgameMultiplayer>.instance.Exit ();
    }

    // LIFECYCLE

    private void Update()
    {
        // The reward row is hidden while a modal window is open and shown again once it closes.
        // SetActive runs only when the state actually changes.
        if (_components.layoutGroup.gameObject.activeSelf &&
            SingleWindow <ModalWindow> .instance.IsOpen)
        {
            _components.layoutGroup.gameObject.SetActive (false);
        }
        else if (!_components.layoutGroup.gameObject.activeSelf &&
            !SingleWindow <ModalWindow> .instance.IsOpen)
        {
            _components.layoutGroup.gameObject.SetActive (true);
        }
    }

    // EVENTS

    public void UE_NextMatch()
    {
        ExitToPreLobby ();
    }

    public void UE_Exit()
    {
        SingleWindow <PostgameMultiplayer>.instance.Exit ();
    }

    public void UE_BonusClaim()
    {
        // adRewardType is read when the ad completes, not when the button is pressed.
        System.Action callback = () =>
        {
            _components.creditReward.AdCallbackComplete(adRewardType);
        };
        // The callback is subscribed before the ad is shown, so a completion is never missed.
        SingleMonoBehaviour<AdManager>.instance.SubscribeOnAdComplete(callback);

        SingleMonoBehaviour<AdManager>.instance.ShowDynamicRewardedAd(AdManager.AdKind.match);
        UGen.GALogEvent("RvMatchClaimed", AnalyticsEventFlags.None);
    }

    public void UE_RentalClaim()
    {
        SingleMonoBehaviour <AdManager> .instance.SubscribeOnAdComplete (RentalClaim);
        SingleMonoBehaviour <AdManager> .instance.ShowDynamicRewardedAd (AdManager.AdKind.match);
    }

    private void RentalClaim()
    {
        System.Action callback = () =>
        {
            _components.rentalReward.AdCallbackComplete (adRewardType);
            UGen.GALogEvent ("RvMatchClaimed", AnalyticsEventFlags.None);
        };

        // For a gadget rental, the completion step runs only when the gadget info menu invokes its
        // callback. An outfit rental completes at once.
        if (adRewardType == AdManager.AdRewardType.GadgetRental)
        {
            SingleWindow <InventoryGadgetInfoMenuController>.instance
                .PushRental (_components.rentalReward.RentalGadget, () => {callback.Invoke ();});
        }
        else if (adRewardType == AdManager.AdRewardType.OutfitRental)
        {
            callback.Invoke ();
        }

        // The claim button is hidden and the timer label shown as soon as the ad finishes, before
        // any gadget menu has been dismissed.
        _components.rentalReward.ShowClaimAdBonusButton(false, true);
    }

    // DISPLAY

    [Sirenix.OdinInspector.Button (Sirenix.OdinInspector.ButtonSizes.Large)]
    internal void Display(MatchRewardsRecord data)
    {
        if (!IsOpen)
        {
            // The window is pushed only if it is not already open, so a repeated Display does not
            // stack it.
            Push (false);
        }

        if (data == null)
        {
            Debug.LogError ("ERROR: EndOfMatchRewardsManager::Display -- No reward data! Exiting to outpost.");
            ExitToPreLobby ();
            return;
        }

        rewards             = data.rewards;

        // DUPLICATES HANDLED AT SERVER

        for (int i = 0; i < rewards.Length; i++)
        {
            PackageYield newReward = rewards[i];

            if (newReward.kind == "gadgets.pip" || newReward.kind == "gadgets.credits")
            {
                GadgetRecord gadgetRecord = InventoryManager.GetGadgetRecordByFriendlyId(newReward.pkey);
                Sprite gadgetSprite = InventoryManager.GetGadgetSpriteByFriendlyId(newReward.pkey);
                // A reward whose gadget is unknown hides the equipment tile. Because all equipment
                // rewards share one tile, a later equipment reward overrides an earlier one.
                _components.equipmentReward.gameObject.SetActive(gadgetRecord != null);

                // A credits kind means the gadget is paid out as credits. That flag becomes
                // showSubstitute, so every pip is filled and the substitute tile shows the
                // credits.
                bool isCredit = newReward.kind == "gadgets.credits";

                if (gadgetRecord != null)
                {
                    // With no pips yet, the total is simply the quantity received. Otherwise the
                    // quantity is added to what the player already has. For example, 2 pips plus 1
                    // gives 3.
                    int reachedCount = gadgetRecord.CurrentPipsObtained < 1 ? newReward.quantity : gadgetRecord.CurrentPipsObtained + newReward.quantity;
                    int progressMax;
                    progressMax     = gadgetRecord.TotalPipsRequired;
                    _components.equipmentReward.PopulateAsProgressive (
                            gadgetRecord.GadgetSprite,
                            reachedCount,
                            progressMax,
                            isCredit, newReward.pkey);
                }

                if(isCredit)
                {
                    Sprite sprite = SingleMonoBehaviour <MarketplaceController> .instance
                        .marketplaceItemData.GetItemIcon (newReward.kind);
                    _components.equipmentSubstitubeReward.PopulateAsReward(sprite, newReward.quantity, 0);
                }
            }
            else if (newReward.kind == "blocks.pip" || newReward.kind == "blocks.block")
            {
                VoxelMetadata voxelMetadata = VoxelMetadataCollection.GetItem (newReward.pkey);
                _components.equipmentReward.gameObject.SetActive (voxelMetadata != null);
                
                if (voxelMetadata != null)
                {
                    int reachedCount = voxelMetadata.CurrentPipsObtained < 1 ? newReward.quantity : voxelMetadata.CurrentPipsObtained + newReward.quantity;
                    
                    _components.equipmentReward.PopulateAsBlockProgressive (
                            voxelMetadata,
                            reachedCount,
                            voxelMetadata.TotalPipsRequired,
                            false, newReward.pkey);
                }
            }
            else if (newReward.kind == "currency.credits")
            {
                // The shown credits include the first bonus entry. The ad's extra credits are held
                // back as the tile's adReward.
                _components.creditReward.PopulateAsReward(null, newReward.quantity + data.bonus[0].quantity, data.ad_reward.credit);
            }
            else if (newReward.kind == "xp")
            {
                Sprite sprite = SingleMonoBehaviour <MarketplaceController> .instance.marketplaceItemData.GetItemIcon ("xp");
                // XP passes -1 as its ad reward.
                _components.xpReward.PopulateAsReward (sprite, newReward.quantity, -1);
            }
        }
        // The ad type comes from the record, not from the reward entries.
        adRewardType = data.RewardType;
        _components.rentalReward.gameObject.SetActive(false);

        _components.creditReward.ShowClaimAdBonusButton(adRewardType == AdManager.AdRewardType.CreditBonus);
        // The rental claim button requires the new-user flow to be finished as well as a rental ad
        // type.
        _components.rentalReward.ShowClaimAdBonusButton(
            NUXManager.instance.isFinished && 
            (adRewardType == AdManager.AdRewardType.OutfitRental || adRewardType == AdManager.AdRewardType.GadgetRental)
            );

        if (adRewardType == AdManager.AdRewardType.OutfitRental)
        {
            AvatarItemLookupData[]  roleplaySetItems = data.ad_reward_preview.RoleplaySetItems;
            _components.rentalReward.gameObject.SetActive (NUXManager.instance.isFinished);
            _components.rentalReward.PopulateAsRental (roleplaySetItems, roleplaySetItems.Length);
        }
        else if (adRewardType == AdManager.AdRewardType.GadgetRental)
        {
            GadgetRecord gadget = InventoryManager.GetGadgetRecordByFriendlyId(data.ad_reward_preview.gadgets[0]);
            if (gadget == null)
            {
                // If the rental gadget cannot be found, both the claim button and the timer label
                // stay hidden. The rental tile also remains inactive from earlier in this method.
                _components.rentalReward.ShowClaimAdBonusButton(false, false);
            }
            else
            {
                _components.rentalReward.gameObject.SetActive (NUXManager.instance.isFinished);
                _components.rentalReward.PopulateAsRental (gadget, gadget.GadgetSprite, 1);
            }
        }

        _components.continueText.SetText ("CONTINUE");

        // SET SPACING

        int count               = 3;

        // DUMMY AD REWARD

        _components.dummyReward.transform.parent.gameObject.SetActive (false);
        _components.dummyReward.gameObject.SetActive (false);

        // The dummy tile is shown only while neither PlayAssociation target is complete. While
        // PlayAssociation2 is incomplete, the tile count rises to 4.
        if (!NUXManager.instance.HasCompletedTarget (NUXTarget.PlayAssociation2))
        {
            count++;

            if (!NUXManager.instance.HasCompletedTarget (NUXTarget.PlayAssociation))
            {
                _components.dummyReward.transform.parent.gameObject.SetActive (true);
                _components.dummyReward.DummyReward ();
            }
        }

        SetLayoutSpacing ((count >= 3) ? 60f : 255f);
    }

    // SETS

    private void SetLayoutSpacing(float _spacing)
    {
        _components.layoutGroup.spacing = _spacing;
    }

    // COMPONENTS

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal EndOfMatchReward  creditReward;
        [SerializeField] internal EndOfMatchReward  equipmentReward;
        [SerializeField] internal EndOfMatchReward  equipmentSubstitubeReward;
        [SerializeField] internal EndOfMatchReward  rentalReward;
        [SerializeField] internal EndOfMatchReward  dummyReward;
        [SerializeField] internal EndOfMatchReward  xpReward;
        [SerializeField] internal TextMeshProUGUI   continueText;
        [SerializeField] internal HorizontalLayoutGroup layoutGroup;
    }
}
