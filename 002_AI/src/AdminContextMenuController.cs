/*
 * Shows or hides an admin context menu and picks which action buttons it offers for one grid
 * element. UpdateContextMenu first hides every action button, then re-enables the ones that fit
 * the element's subStatus. For published items it also uses the flags on the element's activated
 * record. Show and Hide only change the menu's own active state.
 */
using UnityEngine;

public class AdminContextMenuController : MonoBehaviour
{
    [SerializeField]
    private GameObject addToFeatured;
    [SerializeField]
    private GameObject removeFromFeatured;

    [SerializeField]
    private GameObject addToRanked;
    [SerializeField]
    private GameObject removeFromRanked;

    [SerializeField]
    private GameObject addToRampage;
    [SerializeField]
    private GameObject removeFromRampage;

    [SerializeField]
    private GameObject addToRace;
    [SerializeField]
    private GameObject removeFromRace;

    [SerializeField]
    private GameObject addToPlayground;
    [SerializeField]
    private GameObject removeFromPlayground;

    [SerializeField]
    private GameObject addToQuickmatch;
    [SerializeField]
    private GameObject removeFromQuickmatch;

    [SerializeField]
    private GameObject approveForGeneral;
    [SerializeField]
    private GameObject approveForQuickmatch;

    [SerializeField]
    private GameObject addToPC;
    [SerializeField]
    private GameObject removeFromPC;

    [SerializeField]
    private GameObject addToMobile;
    [SerializeField]
    private GameObject removeFromMobile;


    [SerializeField]
    private GameObject reject;
    /// <summary>
    /// UpdateContextMenu never changes this object, so it keeps whatever active state it already
    /// has.
    /// </summary>
    [SerializeField]
    private GameObject edit;


    /// <summary>
    /// Returns early when already active, so repeated calls leave the object as it is.
    /// </summary>
    public void Show()
    {
        if (gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Mirror of Show: returns early when the menu is already inactive.
    /// </summary>
    public void Hide()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(false);
    }

    public void UpdateContextMenu(LevelGridElement menuItem)
    {
        var substatus = SubStatus.InProgress;
        substatus = menuItem.subStatus;

        //HIde all 
        addToFeatured.SetActive(false);
        removeFromFeatured.SetActive(false);
        addToQuickmatch.SetActive(false);
        removeFromQuickmatch.SetActive(false);
        approveForGeneral.SetActive(false);
        approveForQuickmatch.SetActive(false);
        reject.SetActive(false);
        addToRanked.SetActive(false);
        removeFromRanked.SetActive(false);
        addToRampage.SetActive(false);
        removeFromRampage.SetActive(false);
        addToRace.SetActive(false);
        removeFromRace.SetActive(false);
        addToPlayground.SetActive(false);
        removeFromPlayground.SetActive(false);

        addToPC.SetActive(false);
        removeFromPC.SetActive(false);
        addToMobile.SetActive(false);
        removeFromMobile.SetActive(false);

        // Because everything was hidden above, ChangesRequested and any status not listed here
        // leave the menu with no action buttons.
        switch (substatus)
        {
            // Pending items get approval in either form, plus reject.
            case SubStatus.Pending:
                approveForGeneral.SetActive(true);
                approveForQuickmatch.SetActive(true);
                reject.SetActive(true);
                break;

            case SubStatus.Published:
                // A published item with a pending update gets the approve and reject buttons in
                // addition to its flag buttons.
                if (menuItem.pendingStatus == PendingStatus.PendingUpdate)
                {
                    approveForGeneral.SetActive(true);
                    approveForQuickmatch.SetActive(true);
                    reject.SetActive(true);
                }

                // Each flag on the activated record shows exactly one button of its add/remove
                // pair. Example: isQuickmatch true and isRanked false shows removeFromQuickmatch
                // and addToRanked.
                var record = menuItem.activated;
                if (record.isQuickmatch)
                {
                    removeFromQuickmatch.SetActive(true);
                }
                else
                {
                    addToQuickmatch.SetActive(true);
                }

                if (record.isRanked)
                {
                    removeFromRanked.SetActive(true);
                }
                else
                {
                    addToRanked.SetActive(true);
                }

                if (record.isRampage)
                {
                    removeFromRampage.SetActive(true);
                }
                else
                {
                    addToRampage.SetActive(true);
                }

                if (record.isRace)
                {
                    removeFromRace.SetActive(true);
                }
                else
                {
                    addToRace.SetActive(true);
                }

                if (record.isPlayground)
                {
                    removeFromPlayground.SetActive(true);
                }
                else
                {
                    addToPlayground.SetActive(true);
                }

                if (record.isFeatured)
                {
                    removeFromFeatured.SetActive(true);
                }
                else
                {
                    addToFeatured.SetActive(true);
                }

                if (record.isAvailableOnPC)
                {
                    removeFromPC.SetActive(true);
                }
                else
                {
                    addToPC.SetActive(true);
                }

                if (record.isAvailableOnMobile)
                {
                    removeFromMobile.SetActive(true);
                }
                else
                {
                    addToMobile.SetActive(true);
                }
                break;

            // Rejected items can be approved again in either form but get no reject button.
            case SubStatus.Rejected:
                approveForGeneral.SetActive(true);
                approveForQuickmatch.SetActive(true);
                break;

            case SubStatus.ChangesRequested:
            default:
                break;
        }
    }
}
