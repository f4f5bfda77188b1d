/*
 * Shows one claimable reward record with its credit amount and a cooldown timer, and claims it on
 * the server. SetRecord starts the flow: it sets the timer state, hooks the countdown's time-up
 * event and writes the description. A successful claim marks the record unavailable and restarts
 * the countdown from the record's frequency, and when the countdown ends the claimable state
 * returns.
 */
using UnityEngine;
using TMPro;
using u;
using UnityEngine.UI;
using UnityEngine.Events;
using UI.Generic.Countdowns;

internal sealed class RewardableDisplay : MonoBehaviour
{
    [SerializeField]
    private Countdown _countdown;

    [SerializeField]
    private UnityEvent _onClaimable;

    [SerializeField]
    private UnityEvent _onClaimed;

    [SerializeField]
    private UnityEvent _onNotReady;

    [SerializeField]
    private TextMeshProUGUI _descriptionText;

    [SerializeField]
    private string _quantitySuffix;

    [SerializeField]
    private RectTransform _timerContainer;

    private RewardRecord _record;

    /// <summary>
    /// Blocks repeated claims. Only a failed request clears it, so after a success this instance
    /// ignores further taps.
    /// </summary>
    private bool _claiming;

    /// <summary>
    /// Logs an analytics event when the display is disabled while the reward is still claimable.
    /// </summary>
    private void OnDisable()
    {
        if(_record != null && _record.available)
        {
            UGen.GALogEvent("Freedbie_Passed");
        }
    }

    public void UE_Claim()
    {
        if(_claiming)
        {
            return;
        }

        _claiming = true;

        if(_record != null)
        {
            ClaimOnServer(_record.id);
            UGen.GALogEvent("Freedbie_Claimed");
        }
    }

    private void ClaimOnServer(int record)
    {
        Server.Send<ClaimDailyRewardResponse>(string.Format("player/{0}/reward/{1}/buy",LoginManager.ugid, record),
            data => {  ClaimInInstance(data); }, ClaimFailure, false);
    }

    internal void SetRecord(RewardRecord record)
    {
        _record = record;

        CheckTimerCondition();
        BindTimerUp();
        DisplayDescription();
    }

    private void DisplayDescription()
    {
        var skuData = MarketplaceController.instance.GetSkuById(_record.sku);

         //Only one line for right now 
        int creditAmt = skuData.package.credit;
        string output = creditAmt.ToString() + _quantitySuffix;

        _descriptionText.text = output;
    }

    private void ClaimInInstance(ClaimDailyRewardResponse claimRewardResponse)
    {
        // Reads the first purchased record, so the response must contain at least one.
        var quantity = claimRewardResponse.purchased.records[0].quantity;

        MarketplaceController.instance.ShowClaimRewardNotificationBeacon(false);
        _record.available = false;
        _countdown.SetDuration(_record.frequency.duration);
        ShowTimer(true);

        MarketplaceController.instance.RefreshAfterClaim();
    }

    private void ClaimFailure(ErrorMap errorMap)
    {
        _claiming = false;
    }

    private void BindTimerUp()
    {
        _countdown.onTimeUp.AddListener(OnTimerUp);
    }

    private void OnTimerUp()
    {
        ShowTimer(false);
    }

    /// <summary>
    /// An unavailable record counts down from its available_delay, and the timer shows exactly when
    /// the reward is not available.
    /// </summary>
    private void CheckTimerCondition()
    {
        var availableNow = _record.available;

        if(!availableNow)
        {
            _countdown.SetDuration(_record.available_delay);
        }

        ShowTimer(!availableNow);
    }

    /// <summary>
    /// Showing the timer fires the not-ready event; hiding it fires the claimable event.
    /// </summary>
    internal void ShowTimer(bool state)
    {
        (state ? _onNotReady : _onClaimable).Invoke();
        _timerContainer.gameObject.SetActive(state);
    }

    /// <summary>
    /// Instantiates the prefab under parent, activates the copy, moves it first among its siblings
    /// and sets unit scale.
    /// </summary>
    public static RewardableDisplay Create(RewardableDisplay prefab, Transform parent)
    {
        var inst = GameObject.Instantiate(prefab.gameObject, parent, false);
        var comp = inst.GetComponent<RewardableDisplay>();

        inst.SetActive(true);

        var trans = inst.transform;
        trans.SetAsFirstSibling();
        trans.localScale = Vector3.one;

        return comp;
    }
}
