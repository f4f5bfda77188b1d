/*
 * Runs the local player's profile window, with profile, achievements and leaderboard tabs.
 * InitializeOnStartup wires up the profile view, the leaderboard and a global server handler for
 * achievement completions. It then waits until login has finished with a named player before
 * loading progression and filling the profile. Each Push resets to the profile tab, asks the
 * achievement view to refresh, and reloads profile data and the avatar. Player metrics are also
 * sent from here unless the NUX or idle checks suppress them.
 */
using System;
using Daldatec;
using Sirenix.OdinInspector;
using UI.Systems.Social.Profile;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

internal sealed class PersonalProfileView : SingleWindow<PersonalProfileView>
{
    [SerializeField] internal ProfileView profileView;
    [SerializeField] internal AchievementView achievementView;
    [SerializeField] internal LeaderboardManager leaderboardManager;
    [SerializeField] private Components _components;
    [SerializeField] private Data _data;
    
    private static TRoutine waitOnLoaded;

    [Button]
    internal void LogMetric(PlayerMetrics playerMetric, int count)
    {
        // Metrics are dropped while the NUX is active outside a match, and while the player is
        // idle.
        if (PersistantSingletonMonobehaviour<NUXManager>.instance.isActive && !GameStateManager.isInActiveMatch)
        {
            return;
        }
        
        if (StatisticsManager.playerIsIdle)
        {
            return;
        }
        
        // The player id, the metric kind and the count are sent.
        u.ContextServer.SendRequest(builder => PlayerMetric.CreatePlayerMetric(builder, (uint)LoginManager.ugid, (int)playerMetric, count));
    }

    public void InitializeOnStartup()
    {
        profileView.InitPersonalView();
        leaderboardManager.AwakenInstance();
        BindAchievementCompletionContextMessage();

        // The wait needs a non-null player with a non-empty name, because PopulateView reads
        // LoginManager.player.name.
        waitOnLoaded = TRoutine.WaitThenExecute(() => LoginManager.isLoggedInAndActivated && LoginManager.player != null &&
                                                      !UGen.IsNullOrEmpty(LoginManager.player.name), InitProgression);
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        
        // Every open starts on the profile tab, whatever tab was last shown.
        ShowTab(TabType.Profile);
        achievementView.RefreshFromServer();
        PopulateView();
        AvatarPortraitCache.Get(LoginManager.ugid, _components.avatarImage);
    }
    
    private void InitProgression()
    {
        ProgressionDataManager.GetAllOnStartup();
        PopulateView();
    }

    private void PopulateView()
    {
        // Reads LoginManager.player, so this must not run before the player is set.
        ProfileData playerProfileData = ProfileData.Get(LoginManager.ugid, LoginManager.player.name);
        profileView.Populate(playerProfileData);
    }
    
    public void UpdateAvatar()
    {
        PopulateView();
        AvatarPortraitCache.Get(LoginManager.ugid, _components.avatarImage);
    }
    
    public void PopulateIfEmpty()
    {
        // Existing profile data is kept; a load happens only when the view has none.
        if (profileView.HasProfileData)
        {
            return;
        }
        
        PopulateView();
    }

    private void ShowTab(TabType tabType)
    {
        // Exactly one content container is active and only its tab is tinted; opening the
        // achievements tab is also logged.
        var showProfile = tabType == TabType.Profile;
        _components.profileContentContainer.SetActive(showProfile);
        _components.profileTabImage.color = showProfile ? _data.selectedTabColor : _data.unselectedTabColor;
        
        var showAchievements = tabType == TabType.Achievements;
        _components.achievementContentContainer.SetActive(showAchievements);
        _components.achievementsTabImage.color = showAchievements ? _data.selectedTabColor : _data.unselectedTabColor;
        
        var showLeaderboards = tabType == TabType.Leaderboards;
        _components.leaderboardContentContainer.SetActive(showLeaderboards);
        _components.leaderboardTabImage.color = showLeaderboards ? _data.selectedTabColor : _data.unselectedTabColor;
        
        if (showAchievements) 
            UGen.GALogEvent("EntryInAchievements");
    }

    //UE
    public void UE_ShowProfileTab()
    {
        ShowTab(TabType.Profile);
    }
    
    public void UE_ShowAchievementTab()
    {
        ShowTab(TabType.Achievements);
    }

    public void UE_ShowLeaderboardTab()
    {
        ShowTab(TabType.Leaderboards);
    }
    
    public void UE_RenameUser()
    {
        // The profile window is popped on both paths. With enough crystals or a free rename, the
        // name screen opens and is flagged to reopen the profile when it closes; otherwise the
        // crystal purchase opens instead.
        Pop();
        if (SingleMonoBehaviour<MarketplaceController>.instance.currencyPurchaseModal.nameChangeDisplay.hasEnoughCrystals
            || SingleMonoBehaviour<MarketplaceController>.instance.currencyPurchaseModal.nameChangeDisplay.hasFreeRename)
        {
            SingleWindow<NameChangeScreen>.instance.Push();
            SingleWindow<NameChangeScreen>.instance.showProfileOnClose = true;
        }
        else
        {
            SingleMonoBehaviour<MarketplaceController>.instance.OpenCrystalsPurchase();
        }
    }
    
    private void BindAchievementCompletionContextMessage()
    {
        u.ContextServer.RegisterGlobalMessageHandler(response =>
        {
            // The handler receives every server message and acts only on AchievementComplete
            // bodies.
            if (response.BodyType == Response.AchievementComplete)
            {
                achievementView.RefreshFromServer();
                AchievementComplete value = response.Body<AchievementComplete>().Value;
                GetPlayerAchievementDefinitionsResponse.Definition getPlayerAchievementDefinitionsResponseDefinition = ProgressionDataManager.getPlayerAchievementDefinitionsResponse.GetDefinitionById(value.Id);
                ProgressionDataManager.getPlayerAchievementRecordResponse.GetDefinitionByAchievement(getPlayerAchievementDefinitionsResponseDefinition.id);
                // The definition kind is capitalised before parsing, so a kind of "play" maps to
                // Play. A kind that names no member makes Enum.Parse throw.
                var achievementCategory = (AchievementCategory)Enum.Parse(typeof(AchievementCategory), getPlayerAchievementDefinitionsResponseDefinition.kind.ToUppercaseFirst());
                SingleMonoBehaviour<AchievementPopup>.instance.Show(achievementCategory, getPlayerAchievementDefinitionsResponseDefinition);
                UGen.GALogEvent("AchievementCompleted");
            }
        });
    }

    //Subclasses
    [Serializable]
    private class Components
    {
        [SerializeField] internal Image avatarImage;
        [SerializeField] internal Image profileTabImage;
        [SerializeField] internal GameObject profileContentContainer;
        [SerializeField] internal Image achievementsTabImage;
        [SerializeField] internal GameObject achievementContentContainer;
        [SerializeField] internal Image leaderboardTabImage;
        [SerializeField] internal GameObject leaderboardContentContainer;
    }
    
    [Serializable]
    private class Data
    {
        [SerializeField] internal Color selectedTabColor;
        [SerializeField] internal Color unselectedTabColor;
    }

    private enum TabType
    {
        Profile,
        Achievements,
        Leaderboards,
    }
}
