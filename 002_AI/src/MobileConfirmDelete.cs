/*
 * A confirmation modal whose yes button runs a supplied action and then closes all the build-index
 * modals.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MobileConfirmDelete : MonoBehaviour
{
    public Button yesButton;

    public void Open()
    {
        CanvasHider.Activate(GetComponent<CanvasGroup>());
    }

    public void Close()
    {
        CanvasHider.Deactivate(GetComponent<CanvasGroup>());
    }

    public void SetOnClick(Action on_click)
    {
        // Clearing old listeners first means only the latest action runs, however often the modal
        // is opened; the action runs before CloseAll.
        yesButton.onClick.RemoveAllListeners();
        yesButton.onClick.AddListener(()=> on_click());
        yesButton.onClick.AddListener(()=> SingleMonoBehaviour<MobileBuildIndexWindows>.instance.CloseAll());
    }
}
