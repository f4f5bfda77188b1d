/*
 * Drives the gizmo tray on the heads-up display: loadout slots, a thumbnail of the gizmo in hand
 * and a charge meter, plus a main button that deploys, grabs or inspects a gizmo.
 * isSwapableContext decides which controls appear; it is true in an active match, in the PvP
 * outpost or during an active game. RefreshForContext reads it to toggle the tray, mirror its
 * horizontal position and show the first loadout entry. LateUpdate polls every frame to update the
 * charge fill and to close the quick menu on presses outside it. _data.currentGizmoRecord holds
 * the shown record, which Show, Swap and UE_Click all share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniGame;
using EvviNex.TRoutines;
using u;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static MiniGame.RaceComposable;

public class GizmoLoadoutTray : SingleMonoBehaviourAuto<GizmoLoadoutTray>
{
    #region Assign
    [SerializeField] private Components      _components;
    [SerializeField] private Data            _data = new Data();
    [SerializeField] private Events          _events;

    /// <summary>
    /// Evaluated on every access, so each use re-reads InventoryManager.CurrentGizmoLoadout; the
    /// places that index entry 0 need the loadout to have at least one entry.
    /// </summary>
    private GizmoRecord[] currentGizmoLoadout => InventoryManager.CurrentGizmoLoadout;

    /// <summary>
    /// Switches the tray between swapping mode (arrows, charge meter, resources) and quick-menu
    /// mode; it is re-evaluated on every read, so the mode can change between frames.
    /// </summary>
    private bool isInSwapableContext =>
        GameStateManager.isInActiveMatch ||
        GameStateManager.IsPvPOutpost    ||
        HasActiveGame;

    private bool GizmoDeployed => SaveLoadManager.GizmoIsDeployed();

    /// <summary>
    /// True only when a gizmo is deployed, a deployed record exists and that record is flagged as
    /// the demo gizmo; UE_Click tests this before any other branch.
    /// </summary>
    private bool DemoGizmoDeployed => 
        GizmoDeployed && 
        SaveLoadManager.GetDeployedGizmoRecord() != null && 
        SaveLoadManager.GetDeployedGizmoRecord().IsDemoGizmo;
    #endregion
    #region Init

    /// <summary>
    /// Each enable refills the slots from the loadout, closes the quick menu and may schedule the
    /// eye-draw prompt.
    /// </summary>
    private void OnEnable()
    {
        Populate();
        HideTray();
        TryShowEyeDraw();
    }

    /// <summary>
    /// Cancels a pending eye-draw delay and hides both eye-draw objects, so EyeDrawIsActive reads
    /// false and the next enable can schedule the prompt again.
    /// </summary>
    private void OnDisable()
    {
        eyeDrawRoutine.StopIfPlaying();
        _components.playEyeDrawContainer.SetActive(false);
        _components.playEyeDrawSupplement.SetActive(false);
    }
    #endregion
    #region Behaviours
    private void LateUpdate()
    {
        UpdateCharge();
        UpdateBoundsDismissal();
    }
    #endregion
    
    #region EyeDraw

    private TRoutine eyeDrawRoutine = TRoutine.Null;
    public bool EyeDrawIsActive => _components.playEyeDrawContainer.activeSelf;

    /// <summary>
    /// A pending delay is always stopped first. A new one starts only if the prompt isn't already
    /// showing, the player is in the toybox outpost and the NUX target is the gizmo-build step.
    /// </summary>
    public void TryShowEyeDraw()
    {
        eyeDrawRoutine.StopIfPlaying();
        if (!EyeDrawIsActive)
        {
            //Since OnEnable is called on this .. and it's always on...
            //Ignore call when eye draw is already playing
            if (GameStateManager.IsToyboxOutpost &&
                NUXManager.instance.target == NUXTarget.GizmoBuildAssociation)
            {
                eyeDrawRoutine = TRoutine.Start(ShowEyeDraw(), singular: true);
            }
        }
    }

    /// <summary>
    /// Waits two seconds before showing the container and playing its first Stimuli entry; stopping
    /// eyeDrawRoutine within that window cancels the reveal.
    /// </summary>
    private IEnumerator ShowEyeDraw()
    {
        yield return new WaitForSeconds(2);
        _components.playEyeDrawContainer.SetActive(true);
        _components.playEyeDrawContainer.GetComponent<Stimuli>().PlayFirst();
    }
    #endregion
    
    #region Charge

    /// <summary>
    /// Does nothing outside a swappable context or without a local player. GizmoMeter is divided by
    /// 100 to give the 0–1 fill; for example, a meter of 45 gives 0.45 and the label "45%".
    /// </summary>
    private void UpdateCharge()
    {
        if (!isInSwapableContext)
        {
            return;
        }
        if (PlayerCharacter.localInstance == null)
        {
            return;
        }

        bool gizmoIsDeployed = Gizmo.localInstance != null && !Gizmo.localInstance.isDestroyed;
        float chargeRatio = PlayerCharacter.localInstance.GizmoMeter / 100f;
        if (!PlayerCharacter.localInstance.isDriving)
        {
            // Fires onFullCharge on the frame the ratio first becomes exactly 1, then again every
            // 8 seconds while it stays full, and only while the player is on foot. Example: full
            // at time 10 fires and sets the reminder to 18, and still full at 18 fires again. If
            // the meter fills while driving, that edge is used up, so the next event comes from
            // the reminder once the player stops driving.
            if ((_data.deltaFillRatio != 1f && chargeRatio == 1f) || 
                (chargeRatio == 1f && _data.remindFullTime <= Time.time))
            {
                _events.onFullCharge.Invoke();
                _data.remindFullTime = Time.time + 8;
            }
        }
        // Stored after the check so the next frame can detect a change to full.
        _data.deltaFillRatio = chargeRatio;
        _components.chargeUpGraphicFillImage.fillAmount = chargeRatio;

        _components.chargeUpPercentageText.text = $"{Mathf.RoundToInt(chargeRatio * 100f)}%";
        // The thumbnail stays at half alpha until the meter is full or a local gizmo exists and
        // isn't destroyed.
        _components.currentGizmoThumbnail.color =
            gizmoIsDeployed || chargeRatio == 1f ? Color.white : new Color(1, 1, 1, 0.5f);
    }
    #endregion
    
    #region Open

    /// <summary>
    /// Recomputes visibility and layout for the current context. The SetActive calls run in order.
    /// The PvP outpost shows the tray only with an active brawl session or the discovery outpost.
    /// The toybox NUX hides it, and a missing or passenger local player hides it. Finally, an
    /// active game other than QuickMatchRace overrides all of these.
    /// </summary>
    internal void RefreshForContext()
    {
        // Must run before the positioning below, which reads storedXPosition.
        TryStoreBasePosition();

        if (GameStateManager.IsPvPOutpost)
        {
            gameObject.SetActive(BackyardBrawlMiniGame.SessionIsActive || GameStateManager.IsDiscoveryOutpost);
        }
        else
        {
            gameObject.SetActive(true);
        }

        //Fully hide gizmo tray UI during NUX before they build their first gizmo (or load game with it)
        if (GameStateManager.IsToyboxOutpost && !NUXManager.instance.HasCompletedTarget(NUXTarget.PlayAssociation))
        {
            gameObject.SetActive(false);
        }

        // Keeps the earlier decision and also hides the tray when there is no local player or the
        // player is a passenger.
        gameObject.SetActive(gameObject.activeSelf && !(PlayerCharacter.localInstance is null) && !PlayerCharacter.localInstance.isPassenger);

        // Inside an active game other than QuickMatchRace, this replaces every earlier decision:
        // the tray is visible exactly when no race is active.
        if (HasActiveGame && !MiniGameS<QuickMatchRace>.instance.enabled)
        {
            gameObject.SetActive(!RaceComposable.HasActiveRace);
        }

        _data.currentGizmoRecord = Gizmo.localInstance?.GizmoRecord;
        if (_components.currentGizmoThumbnail.sprite != null)
        {
            _components.currentGizmoThumbnail.color = Color.white;
        }

        _components.quickMenuIcon.SetActive(!isInSwapableContext && _data.currentGizmoRecord == null);
        _components.currentGizmoThumbnail.gameObject.SetActive(isInSwapableContext || _data.currentGizmoRecord != null);

        //Swappable Context
        _components.swapLeft.SetActive(isInSwapableContext);
        _components.swapRight.SetActive(isInSwapableContext);
        _components.chargeUpGraphicRectTransform.gameObject.SetActive(isInSwapableContext);
        _components.resourcesContainer.SetActive(isInSwapableContext);

        RectTransform rectTransform = (RectTransform) transform;
        Vector2       v             = rectTransform.anchoredPosition;
        // The stored x is mirrored by context: the negative of its magnitude when swapping,
        // positive otherwise. For example, a stored 120 gives -120 in a swappable context and 120
        // elsewhere. An active non-quick-match game centers the tray at 0 instead.
        v.x                     = _data.storedXPosition;
        v.x                     = Mathf.Abs(v.x) * (isInSwapableContext ? -1 : 1);
        if (HasActiveGame && !MiniGameS<QuickMatchRace>.instance.enabled)
        {
            v.x = 0;
        }
        rectTransform.anchoredPosition = v;

        // The exit button's x is mirrored the same way, and the result is written to both buttons,
        // so the put-away button takes the exit button's position.
        v   = _components.exitRectTransform.anchoredPosition;
        v.x = Mathf.Abs(v.x) * (isInSwapableContext ? -1 : 1);
        _components.putAwayRectTransform.anchoredPosition = v;
        _components.exitRectTransform.anchoredPosition    = v;

        // In a swappable context, the first loadout entry replaces the record read from
        // Gizmo.localInstance above.
        if (isInSwapableContext)
        {
            _data.currentGizmoRecord = currentGizmoLoadout[0];
            Show(_data.currentGizmoRecord);
        }
    }

    /// <summary>
    /// Captures the tray's starting x once. Zero counts as unset, so a tray laid out at x = 0 is
    /// read again on every call; the mirroring uses Mathf.Abs, so a sign read later does not
    /// matter.
    /// </summary>
    private void TryStoreBasePosition()
    {
        if (_data.storedXPosition != 0f)
        {
            return;
        }
        Vector2 v         = ((RectTransform) transform).anchoredPosition;
        _data.storedXPosition = v.x;
    }

    /// <summary>
    /// Fills every slot in order. Slots past the end of the loadout get null, which makes them show
    /// the add-gizmo button; for example, 4 slots with 2 records leave slots 2 and 3 empty.
    /// </summary>
    internal void Populate()
    {
        for (int i = 0; i < _components.gizmoLoadoutTrayItems.Length; i++)
        {
            GizmoRecord currentGizmoLoadoutItem = i > currentGizmoLoadout.Length - 1 ? null : currentGizmoLoadout[i];
            _components.gizmoLoadoutTrayItems[i].Populate(currentGizmoLoadoutItem);
        }
    }

    /// <summary>
    /// Arms a one-second swap cooldown and stores the record before the null check, so showing null
    /// still blocks swapping and activates the thumbnail, which keeps its previous sprite.
    /// </summary>
    internal void Show(GizmoRecord gizmoRecord)
    {
        _data.allowSwapTime                               = Time.time + 1f;
        _data.currentGizmoRecord                          = gizmoRecord;
        _components.quickMenuIcon.SetActive(false);
        _components.currentGizmoThumbnail.gameObject.SetActive(true);
        if (gizmoRecord == null)
        {
            return;
        }
        // The sprite is applied whenever SetThumbnail calls back, and the color is reset from the
        // dimmed state at the same time.
        gizmoRecord.SetThumbnail(sprite =>
        {
           _components.currentGizmoThumbnail.color = Color.white;
           _components.currentGizmoThumbnail.sprite = sprite;
        });

        _components.chargeUpGraphicRectTransform.gameObject.SetActive(isInSwapableContext);
        _components.resourcesContainer.SetActive(isInSwapableContext);
    }
    #endregion
    #region Close

    /// <summary>
    /// In a swappable context it restores the charge meter and resources; elsewhere it swaps the
    /// thumbnail back to the quick-menu icon.
    /// </summary>
    internal void PutAway()
    {
        if (isInSwapableContext)
        {
            _components.chargeUpGraphicRectTransform.gameObject.SetActive(true);
            _components.resourcesContainer.SetActive(true);
        }
        else
        {
            _components.quickMenuIcon.SetActive(true);
            _components.currentGizmoThumbnail.gameObject.SetActive(false);
        }
    }
    #endregion
    #region Interactions
    /// <summary>
    /// Makes the chosen record the inventory's current gizmo. It then gives the inspector a fresh
    /// list of cache indices, one per loadout entry in loadout order, and opens it in its owned
    /// mode.
    /// </summary>
    internal void Select(GizmoRecord gizmoRecord)
    {
        InventoryManager.UpdateCurrentGizmoIndexFromGizmoRecord(gizmoRecord);
        SingleWindow<GizmoInspector>.instance.slideIndices = new List<int>();
        //Gizmo Tray
        foreach (GizmoRecord gizmoRecord1 in InventoryManager.CurrentGizmoLoadout)
        {
            SingleWindow<GizmoInspector>.instance.slideIndices.Add(
                InventoryManager.GetGizmoRecordCacheIndex(gizmoRecord1));
        }

        SingleWindow<GizmoInspector>.instance.OpenOwened();
    }

    /// <summary>
    /// Cycles the shown gizmo through the loadout and wraps at both ends. Outside an active game,
    /// calls within one second of the last Show or Swap are ignored; inside one, every press swaps.
    /// </summary>
    private void Swap(bool right)
    {
        if(!HasActiveGame) //For ease of use for swapping through matches
        {
          if (_data.allowSwapTime > Time.time) return;
        }
        _data.allowSwapTime = Time.time + 1f;

        // With a null record, the step is skipped and entry 0 is shown. A record not found in the
        // loadout starts from index 0, so moving right shows entry 1. Wrap example with 3 entries:
        // moving right from 2 gives 3, which wraps to 0; moving left from 0 gives -1, which wraps
        // to 2.
        int currentIndex = 0;
        //If the current gizmo is added to the loadout, get it's index
        if (_data.currentGizmoRecord != null)
        {
            for (int i = 0; i < currentGizmoLoadout.Length; i++)
            {
                if (_data.currentGizmoRecord == currentGizmoLoadout[i])
                {
                    currentIndex = i;
                }
            }

            if (right)
            {
                currentIndex++;
                if (currentIndex > currentGizmoLoadout.Length - 1)
                {
                    currentIndex = 0;
                }
            }
            else
            {
                currentIndex--;
                if (currentIndex < 0)
                {
                    currentIndex = currentGizmoLoadout.Length - 1;
                }
            }
        }

        _data.currentGizmoRecord = currentGizmoLoadout[currentIndex];
        Show(_data.currentGizmoRecord);
    }
    #endregion
    
    #region Spawning
    public void HideTray()
    {
        _components.quickMenuContents.SetActive(false);
    }

    /// <summary>
    /// Returns early only in preview mode when SaveLoadManager.isLevelGizmo is false; otherwise it
    /// needs a local player and a non-empty loadout.
    /// </summary>
    internal void DeployInitial()
    {
        //Levels own their own gizmos
        if (!SaveLoadManager.isLevelGizmo && GameStateManager.isPreviewMode)
        {
            return;
        }
        GizmoRecord gizmoRecord = currentGizmoLoadout[0]; //Always deploy the one in hand, when coming into context or TP'ing into match
        Basis    basis      = Basis.Global(PlayerCharacter.localInstance.gameObject.transform);
        PlayerCharacter.localInstance.DeployGizmo(gizmoRecord.id);
    }
    
    #endregion
    #region UI Behaviours

    /// <summary>
    /// Closes the quick menu when the left mouse button is held, or any touch lands, outside its
    /// rectangle. The test runs in screen space through the UI camera, every frame, even while the
    /// menu is already hidden.
    /// </summary>
    private void UpdateBoundsDismissal()
    {
        RectTransform rectTransform = (RectTransform)_components.quickMenuContents.transform;

        if (Input.GetMouseButton(0))
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition,
                                                                   CameraManager.uiCamera))
            {
                HideTray();
            }
        }

        // One touch outside the rectangle is enough; the loop returns after hiding.
        if (Input.touchCount > 0)
        {
            foreach (Touch T in Input.touches)
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, T.position,
                    CameraManager.uiCamera))
                {
                    HideTray();
                    return;
                }
            }
        }
    }
    #endregion
    #region UE Callbacks

    /// <summary>
    /// Main tray button. Logs the press, then takes the first matching branch. A demo gizmo opens
    /// the inspector. In a swappable context or preview mode, the press deploys or grabs a gizmo.
    /// Elsewhere it opens the starter-gizmo editor, opens the inspector for a deployed gizmo, or
    /// toggles the quick menu.
    /// </summary>
    public void UE_Click()
    {
        UGen.GALogEvent("GizmoButton");
        if (LoginManager.IsD0)
        {
            UGen.GALogTimedEvent("D0GizmoButton", "D0RideToyGizmo", false);
        }
        //Always go to demo gizmo inspector when you click the gizmo button and you have the demo gizmo
        if (DemoGizmoDeployed)
        {
            SingleWindow<GizmoInspector>.instance.Push(false);
        }
        else if (isInSwapableContext || GameStateManager.isPreviewMode)
        {
            // While the player is inside a gizmo and no game is active, the press does nothing.
            if (PlayerCharacter.localInstance.isInGizmo && !HasActiveGame)
            {
                return;
            }
            // In an active game, every press deploys a gizmo, using the shown record or else the
            // first loadout entry.
            if (HasActiveGame)
            {
                GizmoRecord gizmoRecord = _data.currentGizmoRecord != null
                                              ? _data.currentGizmoRecord
                                              : currentGizmoLoadout[0];
                Basis    basis      = Basis.Global(PlayerCharacter.localInstance.gameObject.transform);
                //Spawn the gizmo right where you are, we'll let all the netcode sync you up during session
                PlayerCharacter.localInstance.DeployGizmo(gizmoRecord.id);
            }
            else

            if (Gizmo.localInstance == null)
            {
                // With no active game and no local gizmo, the shown record, or else the first
                // loadout entry, is deployed.
                GizmoRecord gizmoRecord = _data.currentGizmoRecord != null
                    ? _data.currentGizmoRecord
                    : currentGizmoLoadout[0];
                PlayerCharacter.localInstance.DeployGizmo(gizmoRecord.id);
            }
            else if (Gizmo.localInstance != null && !PlayerCharacter.localInstance.isDriving &&
                     Gizmo.localInstance.hasSteeringWheel)
            {
                // With an existing gizmo that has a steering wheel and a player on foot, the gizmo
                // is moved one unit along the player's up vector and grabbed.
                Gizmo.localInstance.transform.position = PlayerCharacter.localInstance.transform.position +
                                                         PlayerCharacter.localInstance.transform.up;
                Gizmo.localInstance.Grabbed();
            }
        }
        else
        {
            // Outside a swappable context, a player with no saved gizmo is sent to the
            // starter-gizmo editor before any other check.
            if (!LoginManager.hasSavedGizmo)
            {
                SaveLoadManager.instance.EditStarterGizmo();
            }
            else if (GizmoDeployed)
            {
                SingleWindow<GizmoInspector>.instance.Push(false);
            }
            else
            {
                // Slots are refreshed before the toggle so an opening menu reflects the current
                // loadout.
                Populate();
                _components.quickMenuContents.SetActive(!_components.quickMenuContents.activeSelf);
            }
        }
    }
    public void UE_SwapRight()
    {
        Swap(right: true);
    }

    public void UE_SwapLeft()
    {
        Swap(right: false);
    }
    #endregion
    
    [Serializable]
     private class Components
    {
        [SerializeField] internal GizmoLoadoutTrayItem[] gizmoLoadoutTrayItems;
        [SerializeField] internal GameObject swapLeft;
        [SerializeField] internal GameObject swapRight;
        [SerializeField] internal TMPro.TextMeshProUGUI chargeUpPercentageText;
        [SerializeField] internal GameObject resourcesContainer; 
        [SerializeField] internal RectTransform chargeUpGraphicRectTransform;
        [SerializeField] internal Image chargeUpGraphicFillImage;
        [SerializeField] internal GameObject quickMenuContents;
        [SerializeField] internal Image currentGizmoThumbnail;
        [SerializeField] internal GameObject quickMenuIcon;
        [SerializeField] internal RectTransform exitRectTransform;
        [SerializeField] internal RectTransform putAwayRectTransform;
        [SerializeField] internal GameObject playEyeDrawContainer;
        [SerializeField] internal GameObject playEyeDrawSupplement;
    }

    /// <summary>
    /// Runtime state. allowSwapTime and remindFullTime are Time.time deadlines, deltaFillRatio is
    /// the previous frame's charge ratio, and storedXPosition is the tray's base x, with 0 meaning
    /// unset.
    /// </summary>
    [Serializable]
     private class Data
    {
        [SerializeField] internal float chargeUpGraphicSquareSize;
        internal GizmoRecord currentGizmoRecord;
        //Swapping
        internal float allowSwapTime;
        //Opening and Closing
        internal float storedXPosition;
        internal float deltaFillRatio;
        internal float remindFullTime;
    }

    [Serializable]
     private class Events
    {
        /// <summary>
        /// Raised by UpdateCharge when the meter reaches full and again as a repeating reminder.
        /// </summary>
        [SerializeField] internal UnityEngine.Events.UnityEvent onFullCharge;
    }
}
