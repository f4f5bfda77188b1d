/*
 * A single fragments reward entry that shows a part name tinted with the reward's primary colour,
 * the reward amount as a number, and a fill slider for the progress toward the next part level.
 */
using TMPro;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class FragmentsRewardElement : UIBehaviour
{
    [SerializeField]
    private TextMeshProUGUI partNameText;

    [SerializeField]
    private NumberToText numberText;

    [SerializeField]
    private GraphicFillSlider graphicFillSlider;
    public void UpdateFragmentsRewardData(CapsuleRewardSettings rewardData)
    {
        partNameText?.SetText(rewardData.RewardPartName);

        partNameText.color = rewardData.PrimaryColor;

        // Set Reward Amount Text
        SetRewardAmountText(rewardData.RewardAmount);

        // Set Fragments Slider
        graphicFillSlider.SetValue(rewardData.PercentageUntilNextPartLevel);
    }
    private void SetRewardAmountText(int rewardAmount)
    {
        numberText.TextNumberValue = rewardAmount;
    }
}
