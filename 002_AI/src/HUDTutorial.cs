/*
 * Drives the tutorial's NPC dialogue steps and the buttons shown with them. ShowDialogue records
 * in PlayerPrefs that a NUXTarget's dialogue was shown, stores it as currentTarget, and then
 * either starts an NPC auto-speak or completes the step at once. OnDialogueSequenceComplete writes
 * a separate finished flag for currentTarget, which HasFinishedDialogue reads. The public UE_
 * handlers react to the dialogue's choices: each triggers the open dialogue's action, completes
 * the step, or both, and some log an analytics event before opening a navigation panel.
 * currentTarget is the state these calls share, so a completion refers to the last target
 * ShowDialogue accepted.
 */
using UnityEngine;

internal sealed class HUDTutorial : SingleMonoBehaviour<HUDTutorial>
{
    /// <summary>
    /// Starts as NUXTarget.Count, so a completion before any accepted ShowDialogue stores its
    /// finished flag under that enum name.
    /// </summary>
    private NUXTarget currentTarget = NUXTarget.Count;

    /// <summary>
    /// Both strings are PlayerPrefs key prefixes; the target's enum name is appended, giving one
    /// "shown" flag and one "finished" flag per target.
    /// </summary>
    private string tutDialogue = "tutDialogueKey";

    private static string tutDialogueFinished = "tutDialogueFinishedKey";

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// True once OnDialogueSequenceComplete has stored 1 under this state's finished key; an absent
    /// key reads as 0, so targets never completed report false.
    /// </summary>
    internal bool HasFinishedDialogue(NUXTarget state)
    {
        return PlayerPrefs.GetInt(tutDialogueFinished + state.ToString(), 0) > 0;
    }

    internal void ShowDialogue(NUXTarget state, bool canRepeat = false)
    {
        // While a dialogue window is already open the request does nothing, not even marking the
        // target shown, so it is dropped rather than queued.
        if (SingleWindow<NPCDialogueView>.instance.isActiveAndEnabled)
        {
            return;
        }
        string key = tutDialogue + state.ToString();
        // Plays only on the first request unless canRepeat is set; the shown flag is written
        // before the switch, so targets that complete immediately are also marked shown.
        if (canRepeat || PlayerPrefs.GetInt(key, 0) <= 0)
        {
            PlayerPrefs.SetInt(key, 1);
            // Set before the switch because the immediate-completion cases call
            // OnDialogueSequenceComplete, which reads currentTarget.
            currentTarget = state;
            switch (state)
            {
                case NUXTarget.WelcomeAssociation:
                    SingleMonoBehaviour<NPCManager>.instance.StartAutoSpeak(NPCCharacter.Axel, "entry", 1f);
                    break;
                case NUXTarget.ExitTestDriveAssociation:
                    {
                        // A repeat request passes 0 and a first showing passes 60.
                        float timeout = (canRepeat ? 0f : 60f);
                        SingleMonoBehaviour<NPCManager>.instance.StartAutoSpeak(NPCCharacter.Axel, "exit_gizmo", timeout);
                        break;
                    }
                case NUXTarget.PlayAssociation:
                    SingleMonoBehaviour<NPCManager>.instance.StartAutoSpeak(NPCCharacter.Axel, "ready_for_battle_1", 90f);
                    break;
                case NUXTarget.GizmoBuildAssociation:
                    {
                        // Players with 0 or 1 matches get 90, anyone with more gets 1; for example
                        // matches = 2 passes 1.
                        float timeout = ((LoginManager.player.matches <= 1) ? 90f : 1f);
                        SingleMonoBehaviour<NPCManager>.instance.StartAutoSpeak(NPCCharacter.Axel, "ready_for_gizmo_build", timeout);
                        break;
                    }
                case NUXTarget.PlayAssociation2:
                    SingleMonoBehaviour<NPCManager>.instance.StartAutoSpeak(NPCCharacter.Axel, "ready_for_battle_2", 90f);
                    break;
                case NUXTarget.ExploreAssociation:
                    SingleMonoBehaviour<NPCManager>.instance.StartAutoSpeak(NPCCharacter.Rylee, "goodbye", 1f);
                    break;
                // These targets, and any target not listed elsewhere, are completed at once; none
                // of them matches an analytics branch, so no event is logged.
                case NUXTarget.BackyardBrawlUnlockAssocation:
                case NUXTarget.BackyardBrawlAssociation:
                case NUXTarget.CommonsUnlocked:
                case NUXTarget.MovementAssociation:
                default:
                    OnDialogueSequenceComplete(doAnalytics: true);
                    break;
                // These two only mark the target shown and set currentTarget; nothing starts and
                // nothing completes here.
                case NUXTarget.CommonsAssociation:
                case NUXTarget.TokenAssociation:
                    break;
            }
        }
    }

    /// <summary>
    /// The finished flag is written first, so it is kept even when the NUX manager is off and the
    /// rest is skipped. Otherwise the method refreshes the UI, closes an open dialogue window and,
    /// when doAnalytics is set, logs a "No" event for four specific targets.
    /// </summary>
    internal void OnDialogueSequenceComplete(bool doAnalytics)
    {
        PlayerPrefs.SetInt(tutDialogueFinished + currentTarget.ToString(), 1);
        if (PersistantSingletonMonobehaviour<NUXManager>.instance.state == NUXState.Off)
        {
            return;
        }
        UIManager.Refresh();
        if (SingleWindow<NPCDialogueView>.instance.isActiveAndEnabled)
        {
            SingleWindow<NPCDialogueView>.instance.Pop();
        }
        if (!doAnalytics)
        {
            return;
        }
        if (currentTarget == NUXTarget.PlayAssociation)
        {
            UGen.GALogEventWithMaxLimit("NuxDialogPlay1No", 1);
        }
        else if (currentTarget == NUXTarget.PlayAssociation2)
        {
            UGen.GALogEventWithMaxLimit("NuxDialogPlay2No", 1);
        }
        else if (currentTarget == NUXTarget.GizmoBuildAssociation)
        {
            UGen.GALogEventWithMaxLimit("NuxDialogGizmoBuildNo", 1);
        }
        else if (currentTarget == NUXTarget.CommonsAssociation)
        {
            UGen.GALogEventWithMaxLimit("NuxDialogMapNo", 1);
        }
    }

    /// <summary>
    /// The choice handlers pass doAnalytics false so that only their own "Yes" event is logged,
    /// never the matching "No" one.
    /// </summary>
    public void UE_OpenGizmoBuild()
    {
        OnDialogueSequenceComplete(doAnalytics: false);
        UGen.GALogEvent("NuxDialogGizmoBuildYes");
        SingleMonoBehaviourAuto<GizmoLoadoutTray>.instance.UE_Click();
    }

    public void UE_ExitGizmo()
    {
        OnDialogueSequenceComplete(doAnalytics: false);
        PlayerCharacter.localInstance.KillGizmoForNUX();
        PersistantSingletonMonobehaviour<NUXManager>.instance.SetTarget(NUXTarget.PlayAssociation);
        UGen.GALogEvent("NuxDialogGizmoExitYes");
    }

    /// <summary>
    /// Unlike the other dialogue choices, opening the map does not call OnDialogueSequenceComplete;
    /// it only runs the dialogue's action when the window is open.
    /// </summary>
    public void UE_OpenMap()
    {
        TryAcceptMasterQuest();
        UGen.GALogEvent("NuxDialogMapYes");
        HUDBehaviour<NavigationPanel>.instance.UE_OpenOvermap();
    }

    public void UE_OpenPlay()
    {
        // Must run before OnDialogueSequenceComplete, which pops the dialogue window, because
        // TryAcceptMasterQuest only acts while that window is active.
        TryAcceptMasterQuest();
        OnDialogueSequenceComplete(doAnalytics: false);
        // With 0 matches the Play1 event is logged; with any more, the Play2 event.
        UGen.GALogEvent((LoginManager.player.matches <= 0) ? "NuxDialogPlay1Yes" : "NuxDialogPlay2Yes");
        HUDBehaviour<NavigationPanel>.instance.UE_OpenPlay();
    }

    /// <summary>
    /// Each of the remaining Open handlers runs the dialogue action, calls
    /// SaveLoadManager.KillDeployedGizmos with null, and then opens its panel.
    /// </summary>
    public void UE_OpenInventory()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenInventory();
    }

    public void UE_OpenQuests()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenQuests();
    }

    public void UE_OpenFriends()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenFriends();
    }

    public void UE_OpenMail()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenMail();
    }

    public void UE_OpenBuild()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenBuild();
    }

    public void UE_OpenAvatar()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenAvatar();
    }

    public void UE_OpenOptions()
    {
        TryAcceptMasterQuest();
        SaveLoadManager.KillDeployedGizmos(null);
        HUDBehaviour<NavigationPanel>.instance.UE_OpenOptions();
    }

    /// <summary>
    /// Does nothing when the dialogue window is not active.
    /// </summary>
    private void TryAcceptMasterQuest()
    {
        if (SingleWindow<NPCDialogueView>.instance.isActiveAndEnabled)
        {
            SingleWindow<NPCDialogueView>.instance.UE_InvokeAction();
        }
    }
}
