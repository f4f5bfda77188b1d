/*
 * The play-portal block in outposts shows a title and icon that fit the outpost type, and it gates
 * access on new-user tutorial (NUX) progress. When enabled, it updates the "unlocked" animator
 * flag. It turns on its trigger and gate effect once play is unlocked, and it may move the local
 * player near the portal. Grabbing the block, or the local player walking into its trigger, leads
 * to OnEnterQuickPlayPortal. That method only acts in play mode: it asks for confirmation before
 * leaving an active brawl that has a score, and otherwise queues the match type for this outpost
 * and logs analytics events.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using MiniGame;
using TMPro;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using u;

public class QuickPlayPortalBlock : VoxelData
{
    /// <summary>
    /// These texts are set to "PLAY" whenever the mode changes to play or to a build outpost.
    /// </summary>
    [SerializeField] private TextMeshPro[] quickPlayPortalTexts;
    [SerializeField] private Components _components;
    [SerializeField] private Animator _animator;

    [Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshPro titleLabel;
        [SerializeField] internal GameObject battleIconContainer;
        [SerializeField] internal GameObject aiBattleIconContainer;
        [SerializeField] internal GameObject raceIconContainer;
    }
    /// <summary>
    /// This searches the children on every access and may return null.
    /// </summary>
    private NUXElement nuxElement
    {
        get { return transform.GetComponentInChildren<NUXElement>(); }
    }

    public void RefreshAnimator()
    {
        // "unlocked" is true when the tutorial is inactive or the gizmo test drive has been
        // completed.
        int stateHash = Animator.StringToHash("unlocked");
        _animator.SetBool(stateHash, !NUXManager.instance.isActive || NUXManager.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation));
        if(nuxElement)
            nuxElement.Refresh();

        // The trigger is enabled when play is the current tutorial target, the tutorial is
        // inactive, or play was already completed; nothing here disables it again.
        if (NUXManager.instance.target == NUXTarget.PlayAssociation || !NUXManager.instance.isActive || NUXManager.instance.HasCompletedTarget(NUXTarget.PlayAssociation))
        {
            SphereCollider col = GetComponent<SphereCollider>();
            if (col && col.isTrigger)
                col.enabled = true;
        }
    }

    private void SetContextSpecificCosmetics()
    {
        // The checks run in order, so if several outpost flags are true, the first match decides
        // the title and icon.
        if (GameStateManager.IsMovementOutpost)
        {
            _components.titleLabel.text = "PVP RACE";
            SetIconActive(_components.raceIconContainer);
        }
        else if (GameStateManager.IsPvPOutpost)
        {
            _components.titleLabel.text = "BATTLE";
            SetIconActive(_components.battleIconContainer);
        }
        else if (GameStateManager.IsToyboxOutpost)
        {
            _components.titleLabel.text = "BATTLE";
            SetIconActive(_components.aiBattleIconContainer);
        }
        else
        {
            _components.titleLabel.text = "PLAY";
            SetIconActive(null);
        }
    }
    /// <summary>
    /// The parameter hides the component's own gameObject. Passing null turns off all three icon
    /// containers.
    /// </summary>
    private void SetIconActive(GameObject gameObject)
    {
        _components.aiBattleIconContainer.SetActive(_components.aiBattleIconContainer == gameObject);
        _components.battleIconContainer.SetActive(_components.battleIconContainer == gameObject);
        _components.raceIconContainer.SetActive(_components.raceIconContainer == gameObject);
    }

    protected void OnEnable()
    {
        RefreshAnimator();
        SetContextSpecificCosmetics();
        
        // The player is relocated when play is the current target or the test drive is not yet
        // done.
        if(NUXManager.instance.target == NUXTarget.PlayAssociation || !NUXManager.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation))
            TRoutine.Start(this, TransportPlayerDelayed());
        
        // Enable the trigger once play is unlocked
        if (NUXManager.instance.target == NUXTarget.PlayAssociation || !NUXManager.instance.isActive || NUXManager.instance.HasCompletedTarget(NUXTarget.PlayAssociation))
        {
            SphereCollider col = GetComponent<SphereCollider>();
            if (col && col.isTrigger)
                col.enabled = true;

            // The gate effect child is found by name and skipped if it is absent.
            Transform fxPlayGateArea = transform.Find("FX_PlayGateArea");
            if (fxPlayGateArea)
                fxPlayGateArea.gameObject.SetActive(true);
        }
    }

    public override bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
    {
        return true;
    }

    /// <summary>
    /// Every path returns null, so grabbing never leaves anything held. While matchmaking the call
    /// does nothing, and while the test drive is incomplete it only opens the locked window.
    /// </summary>
    public override GameObject Grabbed()
    {
        if (NetworkManager.isMatchmaking)
            return null;

        if (NUXManager.instance.isActive && !NUXManager.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation))
        {
            SingleWindow<PlayTerminalLocked>.instance.Open("To Unlock Play", "Test-Drive a Gizmo");
            return null;
        }

        OnEnterQuickPlayPortal();

        return null;
    }

    private void OnTriggerEnter(Collider other)
    {
        // A trigger entry by the local player acts like a grab, including the same lock checks.
        var player = other.GetPlayer();
        if (PlayerHelpers.IsLocalPlayer(player))
            Grabbed();
    }

    override public void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);

        if (GameStateManager.isStateDestruction || GameStateManager.IsBuildOutpost)
        {
            // The null-conditionals skip a missing array and any missing entries.
            quickPlayPortalTexts?.ForEach(text => { text?.SetText("PLAY"); });
        }
    }

    IEnumerator TransportPlayerDelayed()
    {
        // The player is moved only after three end-of-frame waits.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (GameStateManager.IsToyboxOutpost)
        {
            if (!NUXManager.instance.isActive || NUXManager.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation))
            {
                // In a toybox outpost, the player goes 16 units behind the portal on z when play
                // is unlocked; otherwise they go to an offset of (12, 0, -20).
                PlayerCharacter.localInstance.transform.position = transform.position + new Vector3(0,0,-16);
            }
            else
            {
                PlayerCharacter.localInstance.transform.position = transform.position + new Vector3(12, 0, -20);
            }
        }

        // This event is logged in every outpost, not only in toybox.
        UGen.GALogEvent("PortalPlayUnlocked");
    }

    private void OnEnterQuickPlayPortal()
    {
        if (!GameStateManager.isStateDestruction)
            return;

        // if BossBrawl is active, double-check before exiting the brawl
        if (BackyardBrawlMiniGame.SessionIsActive && HUDBehaviour<HUDBackyardBrawl>.instance.GetScore() > 0)
        {
            SingleModalContent<DialogBox>.instance.Open("End Survival Streak?",
                () => { MiniGameS<BackyardBrawlMiniGame>.instance.EndMiniGame(EarlyEndMiniGame); },
                "End Streak",
                null, "Cancel", false);
            SingleModalContent<DialogBox>.instance.UseSecondaryText(
                "Ending this streak will return you to the Safe Zone \n and reward any Survival Chests earned.");
            
            UGen.GALogEvent("PortalPlayBYB");

            return;
        }

        UGen.GALogEvent("PortalPlayBattle");
        UGen.GALogEventWithCondition("D0PortalPlayBattle", LoginManager.IsD0);

        // PVP race
        if (GameStateManager.IsMovementOutpost)
            SingleWindow<PlayTerminal>.instance.QueueRace();

        // test map PVP
        else if (GameStateManager.IsPvPOutpost)
            SingleWindow<PlayTerminal>.instance.QueueBattle();

        // toybox battle
        else if (GameStateManager.IsToyboxOutpost)
        {
            // Toybox queues a battle with its own arguments, and it logs a tutorial event only for
            // players with no completed matches.
            SingleWindow<PlayTerminal>.instance.QueueBattle(false, true);
            if (LoginManager.player.matches < 1)
                UGen.GALogTutEvent("tut_BattlePortal");
        }
        // else fallback to just opening the terminal
        else
            SingleWindow<PlayTerminal>.instance.Push();

        LogTravelingAnalytics();
    }

    private void EarlyEndMiniGame()
    {
        // After leaving the brawl, a quick match starts after a 5-second delay, if the terminal
        // exists.
        SingleWindow<PlayTerminal>.instance?.DelayStartQuickMatch(5f);
        LogTravelingAnalytics(true);
    }

    /// <summary>
    /// The conditional events fire only when their condition is true; brawl exits add one more
    /// event.
    /// </summary>
    private void LogTravelingAnalytics(bool brawl = false)
    {
        UGen.GALogEvent("PortalPlay");
        UGen.GALogEventWithCondition("PortalPlayToyBox", GameStateManager.IsToyboxOutpost);
        UGen.GALogEventWithCondition("D0PortalPlay", LoginManager.IsD0);
        UGen.GALogEventWithCondition("D0PortalPlayCommons", LoginManager.IsD0 && GameStateManager.IsCommonsOutpost);
        UGen.GALogEventWithCondition("D0PortalPlayToyBox", LoginManager.IsD0 && GameStateManager.IsToyboxOutpost);

        if (brawl)
            UGen.GALogEvent("PortalPlayFromBrawl");
    }
}
