/*
 * Shows the level-up window with its rewards and sequences it with the feature-unlock popups.
 * Queue fills the window for a new level and marks it pending. ShowQueuedRoutine pushes the window
 * only in the pre-lobby state, with no Backyard Brawl session, overmap or other window in the way;
 * otherwise it stays pending for a later retry. Claiming pops the window, offers at most one
 * generic unlock popup through TryShowGenericReward, and retries a pending level-up if nothing
 * else was requested. The pending flag and the displayed level in Data carry state across these
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.SceneManagement;

internal sealed class LevelUpScreen : SingleWindow<LevelUpScreen>
{
    [SerializeField] private Components _components;
    [SerializeField] private Prefab _prefabs;
    [SerializeField] private Data _data;

    /// <summary>
    /// Content is built straight away, but the reward row and claim button stay hidden until
    /// UE_AnimationsComplete. A second call before the window shows replaces the content, so only
    /// the latest level is displayed.
    /// </summary>
    internal void Queue(PlayerForceFactorResponse playerForceFactorResponse)
    {
        _components.rewardContianer.gameObject.SetActive(false);
        _components.claimButton.SetActive(false);
        _data.activeLevelShown = playerForceFactorResponse.player.level;
        
        _components.levelLabel.text = $"LEVEL {playerForceFactorResponse.player.level}!";
        ClearRewards();
        var iconsAndCounts = playerForceFactorResponse.reward.package.GetIconsAndCounts();
        CreateRewards(iconsAndCounts);
        
        _data.queued = true;

        TryShowQueued();
    }
    /// <summary>
    /// Each call starts its own routine. When several are waiting, the first to pass every check
    /// clears the pending flag, and the rest stop at the queued check.
    /// </summary>
    internal void TryShowQueued()
    {
        TRoutine.Start(ShowQueuedRoutine());
    }

    private IEnumerator ShowQueuedRoutine()
    {
        // Wait a half second in case a server message comes right behind the level up.
        yield return new WaitForSeconds(0.5f);
        
        // Any failed check leaves the flag set, so the level-up stays pending until TryShowQueued
        // runs again.
        if (!NetworkManager.isPreLobby)
        {
            yield break;
        }

        if (!_data.queued)
        {
            yield break;
        }

        if (BackyardBrawlMiniGame.SessionIsActive)
        {
            yield break;
        }

        if (OvermapManager.IsOverMapVisible)
        {
            yield break;
        }

        if (WindowManager.hasAnyOpenWindow)
        {
            yield break;
        }

        _data.queued = false;
        Push();
        // NPC auto-speak stays paused while the window is up; UE_Claim resumes it.
        SingleMonoBehaviour<NPCManager>.instance.PauseAutoSpeak();
        HUDBehaviour<NavigationPanel>.instance.RefreshAlerts();
    }

    /// <summary>
    /// Returns true only when a generic reward window was requested. Checks run in a fixed
    /// priority: nothing is shown outside an outpost or over an open window, then a pending
    /// level-up goes first, then the Commons NUX step, then at most one of the Brawl, Speedway and
    /// Finders unlocks. With lastInQueue true no callback is passed. Otherwise the callback lights
    /// that location's overmap beacon and opens the overmap.
    /// </summary>
    public bool TryShowGenericReward(bool lastInQueue = true)
    {
        if (!GameStateManager.IsInOutpost || WindowManager.hasAnyOpenWindow)
        {
            return false;
        }
        
        // The pending level-up takes precedence: it is retried, and the caller is told nothing
        // generic was shown.
        if (_data.queued)
        {
            TryShowQueued();
            return false;
        }
        
        // Commons step: PlayAssociation2 is complete, CommonsUnlocked is not, and the NUX is not
        // finished. Analytics are logged and the CommonsUnlocked target is advanced before the
        // popup is requested.
        if (PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation2)
            && !PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.CommonsUnlocked)
            && !PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished)
        {
            var commonsUnlockCallback = new Action(() =>
            {
                SingleMonoBehaviour<OvermapView>.instance.CommonsNode.EnableOvermapBeaconObject(true);
                PersistantSingletonMonobehaviour<OvermapManager>.instance.Show(false);
                return;
            });
                
            UGen.GALogEvent("CommonsUnlocked");
            UGen.GALogEventWithCondition("D0CommonsUnlocked", LoginManager.IsD0);
            UGen.GALogTutEvent("tut_10_CommonsUnlocked");

            if (PlayerPrefs.GetInt(GameStateManager.multiMatch, 0) > 0)
            {
                UGen.GALogTutEvent("tut_10b_CommonsUnlockedAlt");
            }
            
            PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(NUXTarget.CommonsUnlocked);
            SingleWindow<GenericRewardManager>.instance.TryShow("The Commons",
                "Use The Map To Travel \nTo Any Location",
                lastInQueue ? null : commonsUnlockCallback, true, false, "SHOW ME!");
            return true; // Commons
        }

        // Entering the Commons advances the NUX target but does not return, so an unlock popup can
        // still follow in the same call.
        if (GameStateManager.IsCommonsOutpost && !PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.CommonsAssociation))
        {
            UGen.GALogTutEvent("tut_11_CommonsEntered");
            PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(NUXTarget.CommonsAssociation);
        }

        // One stored counter serves all three unlocks. A popup shows once the displayed level
        // reaches the unlock level while the counter is still below it, and the counter is then
        // set to that level. With unlock levels of, say, 3, 5 and 8, counter 0 and level 6,
        // successive calls show Brawl (counter 3), then Speedway (counter 5), then nothing. An
        // unlock whose level is at or below the stored counter is skipped.
        var ABUnlockLevel = ProgressionFeatureManager.AB_OutpostUnlockLevel(OvermapOutpostType.PVP_0);
        if (_data.activeLevelShown >= ABUnlockLevel && PlayerPrefs.GetInt("ffUnlockGenericCount", 0) < ABUnlockLevel)
        {
            var ABunlockCallback = new Action(() =>
            {
                SingleMonoBehaviour<OvermapView>.instance.PvPNode.EnableOvermapBeaconObject(true);
                PersistantSingletonMonobehaviour<OvermapManager>.instance.Show(false);
                return;
            });
            SingleWindow<GenericRewardManager>.instance.TryShow("Backyard Brawl",
                "Battle Baddies and score max\npoints before you're out!",
                lastInQueue ? null : ABunlockCallback, false, false, "LET'S GO!");
            UGen.GALogEvent("BackyardUnlocked");
            UGen.GALogEventWithCondition("D0BackyardUnlocked", LoginManager.IsD0);
            
            if (!PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoBuildAssociation))
            {
                UGen.GALogEvent("BackyardUnlockedBeforeNUX");
            }
            
            PlayerPrefs.SetInt("ffUnlockGenericCount", ABUnlockLevel);
            
            return true; // Brawl
        }
        
        var movementUnlockLevel = ProgressionFeatureManager.AB_OutpostUnlockLevel(OvermapOutpostType.Movement);
        if (_data.activeLevelShown >= movementUnlockLevel && PlayerPrefs.GetInt("ffUnlockGenericCount", 0) < movementUnlockLevel)
        {
            var movementUnclockCallback = new Action(() =>
            {
                SingleMonoBehaviour<OvermapView>.instance.MovementNode.EnableOvermapBeaconObject(true);
                PersistantSingletonMonobehaviour<OvermapManager>.instance.Show(false);
                return;
            });
            SingleWindow<GenericRewardManager>.instance.TryShow("Gizmo Speedway",
                "Clear the checkpoints\nin record time to win the race!",
                lastInQueue ? null : movementUnclockCallback, false, false, "LET'S GO!");
            UGen.GALogEvent("SpeedwayUnlocked");
            
            PlayerPrefs.SetInt("ffUnlockGenericCount", movementUnlockLevel);
            return true; // Speedway
        }
        
        var discoverUnlockLevel = ProgressionFeatureManager.AB_OutpostUnlockLevel(OvermapOutpostType.Discovery);
        if (_data.activeLevelShown >= discoverUnlockLevel && PlayerPrefs.GetInt("ffUnlockGenericCount", 0) < discoverUnlockLevel)
        {
            var discoverUnlockCallback = new Action(() =>
            {
                SingleMonoBehaviour<OvermapView>.instance.DiscoveryNode.EnableOvermapBeaconObject(true);
                PersistantSingletonMonobehaviour<OvermapManager>.instance.Show(false);
                return;
            });
            SingleWindow<GenericRewardManager>.instance.TryShow("Finder's Falls",
                "Collect the bees\nto earn rewards!!",
                lastInQueue ? null : discoverUnlockCallback, false, false, "LET'S GO!");
            UGen.GALogEvent("FindersUnlocked");
            UGen.GALogEventWithCondition("D0FindersUnlocked", LoginManager.IsD0);
            
            PlayerPrefs.SetInt("ffUnlockGenericCount", discoverUnlockLevel);
            return true; // Finders
        }

        return false;
    }

    private bool TryShowGenericRewardOnClose(bool lastInQueue)
    {
        return TryShowGenericReward(lastInQueue);
    }

    private void CreateRewards(Dictionary<Sprite, int> spriteCountMap)
    {
        // One reward entry is created per distinct sprite, carrying that sprite's count.
        foreach (Sprite sprite in new List<Sprite>(spriteCountMap.Keys))
        {
            CreateReward(sprite, spriteCountMap[sprite]);
        }
    }

    private void CreateReward(Sprite sprite, int count)
    {
        LevelUpScreenReward levelUpScreenReward = Instantiate(_prefabs.levelUpScreenReward.gameObject, _components.rewardContianer, false).GetComponent<LevelUpScreenReward>();
        levelUpScreenReward.Populate(sprite, count);
        _components.levelUpScreenRewards.Add(levelUpScreenReward);
    }

    private void ClearRewards()
    {
        // Removes every entry from the previous level-up so that Queue never stacks rewards from
        // two levels.
        foreach (LevelUpScreenReward levelUpScreenReward in _components.levelUpScreenRewards)
        {
            Destroy(levelUpScreenReward.gameObject);
        }
        _components.levelUpScreenRewards.Clear();
    }
    
    //UE
    public void UE_Claim()
    {
        Pop();
        
        SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
        // Runs before the level increment below, so the unlock checks use the level just
        // displayed. lastInQueue is true, so no overmap callback is attached.
        var genericShown = TryShowGenericRewardOnClose(true);

        // It's possible to level up further after the show is queued.
        if (ProgressionDataManager.PlayerLevel > _data.activeLevelShown)
        {
            // Advances one level per claim rather than jumping to the current level: with shown
            // level 4 and player level 6, the next unlock checks use 5.
            _data.activeLevelShown++;
        }
        
        UGen.GALogEvent("ForceFactorLevelUp", AnalyticsEventFlags.None, ("Level", ProgressionDataManager.PlayerLevel));
        if (LoginManager.IsD0) {
            UGen.GALogEvent("D0ForceFactorLevelUp", AnalyticsEventFlags.None, ("Level", ProgressionDataManager.PlayerLevel));
        }
        // When a generic popup was requested, the pending level-up is not retried here.
        if (!genericShown && _data.queued)
        {
            TryShowQueued();
        }
        SingleMonoBehaviour<NPCManager>.instance.ResumeAutoSpeak();
    }
    
    /// <summary>
    /// Animation event hook; reveals what Queue hid.
    /// </summary>
    public void UE_AnimationsComplete()
    {
        _components.rewardContianer.gameObject.SetActive(true);
        _components.claimButton.SetActive(true);
    }
    
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TMPro.TextMeshProUGUI levelLabel;
        [SerializeField] internal RectTransform rewardContianer; // adhering to existing convention despite the typo
        [SerializeField] internal GameObject claimButton;
        
        internal List<LevelUpScreenReward> levelUpScreenRewards = new List<LevelUpScreenReward>();
    }

    [System.Serializable]
    private class Prefab
    {
        [SerializeField] internal LevelUpScreenReward levelUpScreenReward;
    }
    
    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// True from Queue until a routine pushes the window.
        /// </summary>
        internal bool queued;
        /// <summary>
        /// Level shown on the window; the unlock checks in TryShowGenericReward also compare
        /// against it.
        /// </summary>
        internal int activeLevelShown;
    }
}
