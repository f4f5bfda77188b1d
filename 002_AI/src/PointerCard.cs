/*
 * Shows or hides a card by raising inspector-wired events. A Selfie card is not shown below player
 * level 3, and every hide stores selfiePointerKey as 1 in PlayerPrefs.
 */
using EvviNex.UI;
using UnityEngine;
using UnityEngine.Events;

public class PointerCard : MonoBehaviour
{
    [SerializeField] Events _events;

    [SerializeField] internal PointerCardType type;


    internal void Show()
    {
        if (type == PointerCardType.Selfie && ProgressionDataManager.PlayerLevel < 3)
            return;

        gameObject.SetActive(true);
        _events.onShow.Invoke();
    }

    internal void Hide()
    {
        PlayerPrefs.SetInt("selfiePointerKey", 1);
        _events.onHide.Invoke();
    }

    public void UE_Hide()
    {
        Hide();
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onShow;
        [SerializeField] internal UnityEvent onHide;
    }
}
