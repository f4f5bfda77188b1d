/*
 * Shows the rewards a capsule grants. SetupRewards takes an array of SpendTokenRecord and shows
 * the single-reward layout for one record or the multiple-rewards row for several, then asks the
 * server for a fresh player record. The single layout picks one of three panels by reward type and
 * sets the header from configured titles or the wearable's name. The multiple layout shows at most
 * one credits slot, one crystals slot and one wearable slot. HideGameObjects resets every panel
 * and runs each time the view is enabled, and a static instance is found lazily under the mobile
 * screen-space canvas.
 */
using System.Linq;
using TMPro;
using EvviNex;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CapsuleRewardsView : MonoBehaviour
{
    private static CapsuleRewardsView m_instance;
    /// <summary>
    /// Looks through the children of MobileScreenSpace.instance, inactive ones included, and caches
    /// the view it finds. While nothing is found it returns null and searches again on the next
    /// access.
    /// </summary>
    public static CapsuleRewardsView instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = MobileScreenSpace.instance?.GetComponentInChildren<CapsulePresentation>(true)?.CapsuleRewardsView;
            }

            return m_instance;
        }
    }

    [SerializeField] private TextMeshProUGUI rewardsHeaderText;

    [SerializeField] private NumberToText creditsCurrencyRewardAmountText;
    [SerializeField] private NumberToText crystalsCurrencyRewardAmountText;

    [SerializeField] private NumberToText multipleRewardsCreditsAmountText;
    [SerializeField] private NumberToText multipleRewardsCrystalsAmountText;

    [SerializeField] private GameObject creditsGameObject;
    [SerializeField] private GameObject crystalsGameObject;
    [SerializeField] private GameObject wearablesGameObject;

    [SerializeField] private GameObject multipleRewardsParentGameObject;

    [SerializeField] private GameObject multipleRewardsCreditsGameObject;
    [SerializeField] private GameObject multipleRewardsCrystalsGameObject;
    [SerializeField] private GameObject multipleRewardsWearablesGameObject;

    [SerializeField] private HorizontalLayoutGroup multipleRewardsHorizontalLayoutGroup;

    [SerializeField] private Image rewardImage;

    [SerializeField] private Image multipleRewardsWearableImage;

    [SerializeField] private string creditsRewardTitleName = "CREDITS";
    [SerializeField] private string crystalsRewardTitleName = "CRYSTALS";
    [SerializeField] private string multipleRewardsTitleName = "YOUR REWARDS!";

    [SerializeField] private string creditsRewardTypeName = "Currency";

    [SerializeField] private int multipleRewardsSpacing = 50;
    [SerializeField] private float multipleRewardsSpacingMultiplier = 0.25f;

    private void OnEnable()
    {
        HideGameObjects();
    }

    private void UpdateRewardsTitleText(string titleText)
    {
        // The title is always shown in upper case, so configured and wearable names need not be
        // capitalised.
        rewardsHeaderText?.SetText(titleText.ToUpper());
    }

    public void HideGameObjects()
    {
        // Both reward images are reset to a fixed hex tint. The wearable branches set them back to
        // white once a sprite is assigned.
        if (rewardImage != null)
            { rewardImage.color = ColorEx.NewColor("231F20"); }

        if (multipleRewardsWearableImage != null)
            { multipleRewardsWearableImage.color = ColorEx.NewColor("231F20"); }

        creditsGameObject.SetActive(false);
        crystalsGameObject.SetActive(false);
        wearablesGameObject.SetActive(false);

        multipleRewardsCreditsGameObject.SetActive(false);
        multipleRewardsCrystalsGameObject.SetActive(false);
        multipleRewardsWearablesGameObject.SetActive(false);

        multipleRewardsParentGameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the shown credits amount with the NumberToText component disabled around the write,
    /// then enables it again.
    /// </summary>
    public void ResetCreditsCurrency()
    {
        creditsCurrencyRewardAmountText.enabled = false;
        creditsCurrencyRewardAmountText.Text.text = "";
        creditsCurrencyRewardAmountText.enabled = true;
    }
    public void SetupRewards(SpendTokenRecord[] rewardRecords)
    {
        // An empty array shows nothing and skips the player refresh below.
        if (rewardRecords.IsGreaterThanZero())
        {
            // Multi Rewards
            if (rewardRecords.Length > 1)
            {
                SetupMultipleRewards(rewardRecords);
            }
            else // Single Reward
            {
                SpendTokenRecord firstReward = rewardRecords[0];
                SetupSingleReward(firstReward);
            }

            // Runs after the panels are set, passing RefreshPlayer as the callback for the fetched
            // player record.
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            
        }
    }

    private void SetupMultipleRewards(SpendTokenRecord[] rewardRecords)
    {
        int rewardsAmount = rewardRecords.Length;

        // Update Number Spacing
        if (multipleRewardsHorizontalLayoutGroup != null)
        {
            // One or two rewards use the full spacing. Three or more use the scaled spacing, for
            // example 50 × 0.25 = 12.5.
            if (rewardsAmount <= 2)
            {
                multipleRewardsHorizontalLayoutGroup.spacing = multipleRewardsSpacing;
            }
            else
            {
                multipleRewardsHorizontalLayoutGroup.spacing = (multipleRewardsSpacing * multipleRewardsSpacingMultiplier);
            }
        }

        // Update Text
        UpdateRewardsTitleText(multipleRewardsTitleName);

        // Clears panels and image tints from any earlier display before the matching slots are
        // enabled again.
        HideGameObjects();

        // Get Rewards
        SpendTokenRecord currencyCreditsReward = rewardRecords.Where(i => i.IsCurrencyCreditsReward).FirstElement();
        SpendTokenRecord currencyCrystalReward = rewardRecords.Where(i => i.IsCurrencyCrystalsReward).FirstElement();
        SpendTokenRecord wearablesReward = rewardRecords.Where(i => i.IsWearablesReward).FirstElement();

        // Update Logic
        if (currencyCreditsReward != null)
        {
            multipleRewardsCreditsAmountText.TextNumberValue = currencyCreditsReward.quantity;

            multipleRewardsCreditsGameObject.SetActive(true);
        }

        if (currencyCrystalReward != null)
        {
            multipleRewardsCrystalsAmountText.TextNumberValue = currencyCrystalReward.quantity;

            multipleRewardsCrystalsGameObject.SetActive(true);
        }

        // Wearables
        if (wearablesReward != null)
        {
            if (multipleRewardsWearableImage != null)
            {
                // The sprite is cleared first so an earlier wearable's sprite does not remain when
                // this one has no default variant.
                multipleRewardsWearableImage.sprite = null;
            }

            var defaultVariant = wearablesReward.AvatarItemLookupData.DefaultVariant;
            if (defaultVariant != null)
            {
                var sprite = wearablesReward.WearablesSprite;
                if (multipleRewardsWearableImage != null)
                {
                    multipleRewardsWearableImage.sprite = sprite;
                    multipleRewardsWearableImage.color = Color.white;
                }

                multipleRewardsWearablesGameObject.SetActive(true);
            }
        }

        // The parent row is activated even when no slot matched, which leaves only the title
        // visible.
        multipleRewardsParentGameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike HideGameObjects, this does not reset the image tint or the multiple-reward slots; it
    /// hides the parent row instead.
    /// </summary>
    private void SetupSingleReward(SpendTokenRecord rewardRecord)
    {
        // Hide GameObjects
        creditsGameObject.SetActive(false);
        crystalsGameObject.SetActive(false);
        wearablesGameObject.SetActive(false);
        multipleRewardsParentGameObject.SetActive(false);

        // Check Single Reward
        SpendTokenRecord singleRewardRecord = rewardRecord;
        // A null record or an Unknown type leaves every panel hidden and the header text
        // unchanged.
        if (singleRewardRecord != null && singleRewardRecord.CurrentRewardType != SpendTokenRecord.RewardType.Unknown)
        {
            string titleName = "";
            // Clears the header first, so a case that sets no title leaves it empty.
            UpdateRewardsTitleText(titleName);

            switch (singleRewardRecord.CurrentRewardType)
            {
                case SpendTokenRecord.RewardType.Credits:
                    titleName = creditsRewardTitleName;
                    UpdateRewardsTitleText(titleName);

                    creditsCurrencyRewardAmountText.TextNumberValue = singleRewardRecord.quantity;
                    creditsGameObject.SetActive(true);
                    break;

                case SpendTokenRecord.RewardType.Crystals:
                    titleName = crystalsRewardTitleName;
                    UpdateRewardsTitleText(titleName);

                    crystalsCurrencyRewardAmountText.TextNumberValue = singleRewardRecord.quantity;
                    crystalsGameObject.SetActive(true);
                    break;

                case SpendTokenRecord.RewardType.Wearable:

                    var defaultVariant = singleRewardRecord.AvatarItemLookupData.DefaultVariant;
                    if (defaultVariant != null)
                    {
                        titleName = singleRewardRecord.WearablesName;

                        if (titleName.IsNullOrEmpty())
                        {
                            // Falls back to the multiple-rewards title with every capital S
                            // removed, so "YOUR REWARDS!" becomes "YOUR REWARD!".
                            titleName = multipleRewardsTitleName.Replace("S", "");
                        }

                        UpdateRewardsTitleText(titleName);

                        var sprite = singleRewardRecord.WearablesSprite;

                        if (rewardImage != null)
                        {
                            rewardImage.color = Color.white;
                            rewardImage.sprite = sprite;
                        }
                    }
                    // The panel is activated even without a default variant. In that case the
                    // title stays empty and the image is left as it was.
                    wearablesGameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Activating an inactive view runs OnEnable, which hides every panel, so SetupRewards must be
    /// called after this, not before.
    /// </summary>
    public void EnableCapsuleRewardsView(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

}
