using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

/// <summary>
/// Card that starts face down and flips once to show a currency reward. Fill it with PopulateReward
/// before calling FlipCard.
/// </summary>
public class MobileCapsuleRewardElement : MonoBehaviour
{
    [SerializeField]
    //each border represents a different rarity, to change which one is visible change which object is active
    private GameObject[] rarityBorders;
    //each banner is assigned to a rarity, to change which one is visible change which object is active
    [SerializeField]
    private GameObject[] rarityBanners;
    //every roll results in a new card back being loaded, these are the different color backs
    [SerializeField]
    private GameObject[] cardBacks;
    //these represent the front, one icon per card back
    [SerializeField]
    private GameObject[] cardFrontIcons;
    [SerializeField]
    //colors for card backs as there is only 1 card back object for currency.
    private Color[] cardBackColors;
    [SerializeField]
    //graphic for currency background
    private Graphic currencyCardBack;
    [SerializeField]
    private Image rewardFragmentsIcon;
    [SerializeField]
    private Image rewardCurrencyIcon;
    [SerializeField]
    private GameObject currencyIcon;
    [SerializeField]
    private GameObject fragmentIcon;
    [SerializeField]
    //under card back, tells you what you won
    private TextMeshProUGUI rewardType;
    [SerializeField]
    //under card front, weapon name or credits
    private TextMeshProUGUI rewardLabel;
    [SerializeField]
    //under card front, amount of reward
    private TextMeshProUGUI rewardAmount;
    [SerializeField]
    private CanvasGroup cardBack;
    [SerializeField]
    private CanvasGroup cardFront;
    private bool isFlipped;
    private float targetZ = -100;
    private float liftTime = 0.25f;
    private float flipTime = 0.2f;
    private float originZ;
    private int rewardIndex;
    private GadgetType currentRewardType;
    private int currentRewardAmount;

    /// <summary>
    /// Returns null if the card has already flipped, so a second tap does nothing. isFlipped is
    /// never cleared here, so a card flips only once.
    /// </summary>
    public Coroutine FlipCard()
    {
        if (isFlipped)
            return null;

        isFlipped = true;
        return StartCoroutine(CardFlipCoroutine());
    }

    /// <summary>
    /// The card lifts, then turns to 90 degrees, then swaps faces, then turns to 180 degrees while
    /// it returns. The coroutine ends 0.15 seconds after the last tweens start, before they finish.
    /// </summary>
    IEnumerator CardFlipCoroutine()
    {
        LeanTween.moveLocalZ(gameObject, targetZ, liftTime); //moves forward
        yield return new WaitForSeconds(liftTime);

        LeanTween.rotateLocal(gameObject, new Vector3(0, 90, 0), flipTime);
        yield return new WaitForSeconds(flipTime);

        //show the card front
        CanvasHider.Deactivate(cardBack);
        CanvasHider.Activate(cardFront);

        // Turning the amount off and on again in the same frame re-runs its enable logic.
        rewardAmount.gameObject.SetActive(false);
        rewardAmount.gameObject.SetActive(true);
        // rewardIndex comes from SetCardback, so the front icon always matches the back that was
        // shown.
        cardFrontIcons[rewardIndex].SetActive(true);

        // This second rotation to 180 starts once the card is edge-on at 90 degrees.
        LeanTween.rotateLocal(gameObject, new Vector3(0, 180, 0), flipTime);

        LeanTween.moveLocalZ(gameObject, originZ, liftTime);

        yield return new WaitForSeconds(0.15f);
    }

    /// <summary>
    /// rarity indexes rarityBorders, rarityBanners and cardBackColors, so it must be a valid index
    /// in all three arrays.
    /// </summary>
    public void PopulateReward(int credits, int rarity)
    {
        rewardType.gameObject.SetActive(true);
        SetIcon(0);
        SetRarity(rarity);
        // GadgetType.count matches no case, so the switch default picks back 0, the currency back.
        SetCardback(GadgetType.count);
        rewardLabel.SetText("CREDITS");
        rewardAmount.SetText(credits.ToString());
        rewardType.SetText("CREDITS");
        // Resets the card face down. isFlipped is not reset, so a card that has already flipped
        // stays unflippable.
        CanvasHider.Activate(cardBack);
        CanvasHider.Deactivate(cardFront);

        currentRewardType = GadgetType.count; //marks the reward as currency
        currentRewardAmount = credits;
    }

    /// <summary>
    /// Index 0 shows the currency icons. Any other value shows the fragment icons.
    /// </summary>
    void SetIcon(int index)
    {
        currencyIcon.SetActive(false);
        fragmentIcon.SetActive(false);
        rewardCurrencyIcon.gameObject.SetActive(false);
        rewardFragmentsIcon.gameObject.SetActive(false);
        if (index == 0)
        {
            currencyIcon.SetActive(true);
            rewardCurrencyIcon.gameObject.SetActive(true);
            return;
        }
        fragmentIcon.SetActive(true);
        rewardFragmentsIcon.gameObject.SetActive(true);
    }

    //set the rarity borders and banners colors
    void SetRarity(int index)
    {
        // rarityBanners must be at least as long as rarityBorders.
        for (int i = 0; i < rarityBorders.Length; i++)
        {
            rarityBorders[i].SetActive(i == index);
            rarityBanners[i].SetActive(i == index);
        }

        currencyCardBack.color = cardBackColors[index];
    }

    void SetCardback(GadgetType gadgetType)
    {
        // cardFrontIcons must be at least as long as cardBacks, since each back has a front icon
        // at the same index.
        for (int i = 0; i < cardBacks.Length; i++)
        {
            cardBacks[i].SetActive(false);
            cardFrontIcons[i].SetActive(false);
        }

        // Gadget types without a case fall back to index 0.
        switch (gadgetType)
        {
            default:
                cardBacks[0].SetActive(true);
                rewardIndex = 0;
                break;
            case GadgetType.melee:
                cardBacks[1].SetActive(true);
                rewardIndex = 1;
                break;
            case GadgetType.potatoGun:
                cardBacks[2].SetActive(true);
                rewardIndex = 2;
                break;
            case GadgetType.rocketLauncher:
                cardBacks[3].SetActive(true);
                rewardIndex = 3;
                break;
            case GadgetType.zapGun:
                cardBacks[4].SetActive(true);
                rewardIndex = 4;
                break;
        }
    }

    public void OnButtonClicked()
    {
    }
}
