/*
 * Shows one pip as hidden, empty or filled by activating this object and at most one of its two
 * child markers.
 */
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventorySlotPipElement : UIBehaviour
{
    [SerializeField]
    private RectTransform emptyPip;

    [SerializeField]
    private RectTransform filledPip;


    public void Hide()
    {
        // Hide deactivates the root and both markers, so a pip shown later never carries a stale
        // marker.
        gameObject.SetActive(false);
        emptyPip?.gameObject.SetActive(false);
        filledPip?.gameObject.SetActive(false);
    }

    public void ShowEmptyPip()
    {
        gameObject.SetActive(true);
        emptyPip?.gameObject.SetActive(true);
        filledPip?.gameObject.SetActive(false);
    }

    public void ShowFilledPip()
    {
        gameObject.SetActive(true);
        emptyPip?.gameObject.SetActive(false);
        filledPip?.gameObject.SetActive(true);
    }
}
