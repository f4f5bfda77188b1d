/*
 * Lays out a row of pip elements that shows progress as filled pips followed by empty ones.
 * Records of either kind pass their obtained and required pip counts to ShowPips.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using EvviNex;

public class InventorySlotPipView : UIBehaviour
{
    [SerializeField]
    private InventorySlotPipElement[] pipElements;

    protected override void OnEnable()
    {
        // Child pips, including inactive ones, are collected only when no array was assigned.
        if (pipElements == null)
        {
            pipElements = GetComponentsInChildren<InventorySlotPipElement>(true);
        }
    }

    public void HidePips()
    {
        pipElements?.ForEach(pip => pip.Hide());
    }
    
    public void ShowPipsFull()
    {
        pipElements?.ForEach(pip => pip.ShowFilledPip());
    }

    public void UpdatePipView(GadgetRecord gadgetRecord)
    {
        ShowPips(gadgetRecord.CurrentPipsObtained, gadgetRecord.TotalPipsRequired);
    }
    
    public void UpdatePipView(VoxelMetadata gizmoStatsBlocksRcord)
    {
        ShowPips(gizmoStatsBlocksRcord.CurrentPipsObtained, gizmoStatsBlocksRcord.TotalPipsRequired);
    }

    public void ShowPips(int pipsFilledCount, int pipTotalCount)
    {
        // The whole row is redrawn only when pipElements passes the IsGreaterThanZero and
        // IsGreaterThanOrEqualValue(pipTotalCount) checks. Otherwise the current display stays as
        // it is.
        if (pipElements.IsGreaterThanZero() && pipElements.IsGreaterThanOrEqualValue(pipTotalCount))
        {
            HidePips();
            
            // For 2 filled of 4 total, pips 0 and 1 are filled, 2 and 3 are empty, and the rest
            // stay hidden. A filled count above the total simply fills all of the total.
            for (int i = pipTotalCount, n = 0; n < i; n++)
            {
                if (n < pipsFilledCount)
                {
                    pipElements[n].ShowFilledPip();
                }

                else
                {
                    pipElements[n].ShowEmptyPip();
                }
            }
        }
    }
}
