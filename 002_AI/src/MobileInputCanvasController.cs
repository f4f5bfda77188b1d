/*
 * Shows and hides the mobile construction controls. EnableConstructionControls ignores requests
 * while GizmoAssemblyManager.assembling is true. Enabling cancels any pending delayed hide,
 * activates the controls and their CanvasGroup through CanvasHider. Disabling deactivates them
 * immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MobileInputCanvasController : SingleMonoBehaviour<MobileInputCanvasController>
{
    public GameObject scaledCanvas;
    public GameObject constructionControls;
    private Coroutine hideControlsRoutine;

    private void ShowConstructionControls()
    {
        if (hideControlsRoutine != null)
        {
            // Stopping a pending hide first keeps it from switching the controls off after they
            // are shown.
            StopCoroutine(hideControlsRoutine);
            hideControlsRoutine = null;
        }
        constructionControls.gameObject.SetActive(true);
    }

    private IEnumerator HideConstructionControls()
    {
        // Waits one frame before deactivating, then clears the handle so ShowConstructionControls
        // sees nothing pending.
        yield return null;
        constructionControls.gameObject.SetActive(false);
        hideControlsRoutine = null;
    }

    public void EnableConstructionControls(bool enable)
    {
        if (GizmoAssemblyManager.assembling) return;

        var controlsCanvasGroup = constructionControls.GetComponent<CanvasGroup>();

        if (enable)
        {
            ShowConstructionControls();
            CanvasHider.Activate(controlsCanvasGroup);
        }
        else
        {
            constructionControls.gameObject.SetActive(false);
            CanvasHider.Deactivate(controlsCanvasGroup);
        }
    }

}
