/*
 * Drives a profile screen for the local player or for a peer. Populate stores the profile, shows
 * its name and starts three independent server requests, whose handlers fill in the avatar and ID,
 * the stat rows, and the level bar. Responses may arrive in any order, but each handler reads the
 * stored profile, so Populate must run first. For the local player the level response also updates
 * local progression caches and widgets, and InitPersonalView subscribes to server level-up
 * messages that repeat that refresh. For peers, an async online-status lookup decides which
 * friend, party, join and report buttons show, while the UE_ methods are UI callbacks for filters,
 * social actions, admin tools, account linking and renaming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using Photon.Pun;
using Photon.Realtime;
using Daldatec;
using Player = Photon.Realtime.Player;
using Sirenix.OdinInspector;
using TMPro;
using UI.Systems.Social;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using EvviNex.TRoutines;
using EvviNex;
using u;

/// <summary>
/// Inspector-assigned references live in three serialized groups: scene widgets in Components,
/// tuning values and runtime state in Data, and the stat row template in Prefabs.
/// </summary>
internal sealed class ProfileView : MonoBehaviour
{
    #region data

    [Serializable]
    class Components
    {
        [SerializeField] internal TextMeshProUGUI nameLabel;
        [SerializeField] internal TextMeshProUGUI playerIdLabel;
        [SerializeField] internal Image levelFillImage;
        [SerializeField] internal TextMeshProUGUI levelLabel;
        [SerializeField] internal TextMeshProUGUI levelProgressLabel;
        [SerializeField] internal PlayerAvatar malePlayerAvatar;
        [SerializeField] internal PlayerAvatar femalePlayerAvatar;
        [SerializeField] internal Shader avatarShader;
        [SerializeField] internal RectTransform statContainer;
        /// <summary>
        /// Not serialized; PopulatePlayer assigns it from whichever avatar it chose, and DelayDance
        /// later uses it for the dance trigger.
        /// </summary>
        internal Animator avatarAnimator;

        [SerializeField] internal Image filterLifetimeImage;
        [SerializeField] internal TextMeshProUGUI filterLifetimeLabel;
        [SerializeField] internal Image filterWeekImage;
        [SerializeField] internal TextMeshProUGUI filterWeekLabel;
        [SerializeField] internal Image filterDayImage;
        [SerializeField] internal TextMeshProUGUI filterDayLabel;
        [SerializeField] internal TextMeshProUGUI filterLabel;
        [SerializeField] internal GameObject filterContainer;

        [Space(15)]
        [SerializeField] internal GameObject addFriendButton;
        [SerializeField] internal GameObject cancelFriendRequestButton;
        [SerializeField] internal GameObject removeFriendButton;
        [SerializeField] internal GameObject visitHomebaseButton;
        [SerializeField] internal GameObject reportButton;
        [SerializeField] internal GameObject administrateButton;
        [SerializeField] internal GameObject lookUpUser;
        [SerializeField] internal GameObject joinGameButton;
        [SerializeField] internal GameObject inviteToGroup;
        [SerializeField] internal Image linkNativePlatformBackgroundImage;
        [SerializeField] internal Image linkNativePlatformIcon;
        [SerializeField] internal TextMeshProUGUI linkNativePlatformText;
        [SerializeField] internal GameObject accountLinkingInfoContianer;
        [SerializeField] internal ScrollRect scrollRect;
        [SerializeField] internal Image scrollImage;
        /// <summary>
        /// Runtime list of the stat rows instantiated under statContainer, kept in creation order
        /// so PopulateStats can reuse them by index.
        /// </summary>
        internal List<ProfileStat> profileStats = new List<ProfileStat>();
    }


    [Serializable]
    class Data
    {
        [SerializeField] internal string animationTriggerIntro;
        [SerializeField] internal string animationTriggerDance;
        [SerializeField] internal ProfileStatData profileStatData;

        /// <summary>
        /// Set by Populate and read by the server handlers, the button logic and every social UI
        /// action, so it must be assigned before any of them run.
        /// </summary>
        internal ProfileData profileData;

        [SerializeField] internal Color selectedFilterColor;
        [SerializeField] internal Color unselectedFilterColor;
        [SerializeField] internal Color selectedFilterLabelColor;
        [SerializeField] internal Color unselectedFilterLabelColor;
        /// <summary>
        /// Divisor that turns scrolled pixels into the fade curve's input; UpdateScrollFade
        /// replaces a zero value with 1 at runtime.
        /// </summary>
        [SerializeField] internal float scrollfadeRange;
        /// <summary>
        /// Evaluated with the scrolled distance divided by scrollfadeRange; its output becomes the
        /// alpha of scrollImage.
        /// </summary>
        [SerializeField] internal AnimationCurve scrollFadeAlphaOverScrollRange;
        /// <summary>
        /// Holds the last force factor response that PopulateXp displayed.
        /// </summary>
        internal PlayerForceFactorResponse playerForceFactorResponse;
        
        [PropertySpace(16)]
        [SerializeField] internal Sprite linkGoogleIconSprite;
        [SerializeField] internal Sprite linkGameCenterSprite;
        /// <summary>
        /// Default captions and colors for the not-yet-linked state; SetPlatformDependantComponents
        /// passes true, so the Google variants are the ones it applies.
        /// </summary>
        [SerializeField] internal string linkGoogleText = "LINK TO GOOGLE PLAY";
        [SerializeField] internal string linkGameCenterText = "LINK TO GAME CENTER";
        [SerializeField] internal string accountLinkedText = "ACCOUNT LINKED";
        
        [SerializeField] internal Color linkGoogleColor = "1B7443".HexToColor();
        [SerializeField] internal Color linkGameCenterColor = "3B2462".HexToColor();
        [SerializeField] internal Color accountLinkedColor = Color.cyan;
    }


    [Serializable]
    class Prefabs
    {
        [SerializeField] internal ProfileStat profileStat;
    }

    #endregion

    [SerializeField] Components _components;
    [SerializeField] Data _data;
    [SerializeField] Prefabs _prefabs;

    /// <summary>
    /// True once Populate has stored a profile; nothing in this class clears the field again.
    /// </summary>
    public bool HasProfileData => _data.profileData != null;

    #region lifecycle

    /// <summary>
    /// Runs each time the view is shown, so admin visibility, link controls, scroll position and
    /// the dance timer are set again on every open.
    /// </summary>
    void OnEnable()
    {
        // The null checks let prefabs leave the admin buttons unassigned; when assigned, their
        // visibility follows the admin flag.
        if (_components.administrateButton)
        {
            _components.administrateButton.gameObject.SetActive(LoginManager.isAdmin);
        }

        if (_components.lookUpUser)
        {
            _components.lookUpUser.gameObject.SetActive(LoginManager.isAdmin);
        }

		SetPlatformDependantComponents();

        // On a vertical ScrollRect, 1 is the top, so every open starts at the top and the scroll
        // fade input starts at zero.
        _components.scrollRect.verticalNormalizedPosition = 1;
        
        StopCoroutine(DelayDance());
        // Schedules the dance animation 15 seconds after the view is enabled.
        StartCoroutine(DelayDance());
    }

    void Awake()
    {
        // The filter dropdown starts closed; UE_ShowFilters opens it and each scope choice closes
        // it again.
        UE_HideFilters();
    }

    void Update()
    {
        // Recomputed every frame so the fade follows both user scrolling and changes in content
        // height as stat rows are added.
        UpdateScrollFade();
    }

    #endregion


    #region population

    /// <summary>
    /// Entry point for showing a profile; it stores the profile first because the response handlers
    /// started below read _data.profileData.
    /// </summary>
    internal void Populate(ProfileData profileData)
    {
        _data.profileData = profileData;

        // Shows the cached name right away; PopulatePlayer overwrites it with the server's name
        // when that response arrives.
        _components.nameLabel.text = profileData.name;

        GetPlayer(profileData.ugid);
        GetMetrics(profileData.ugid);
        // false marks this as a plain refresh, so a local-player refresh does not cache a
        // level-up.
        GetPlayerForceFactor(profileData.ugid, false);

        // Comparing against the logged-in ugid separates peer profiles, which get an async button
        // decision, from the personal profile, which only updates the account link controls.
        if (profileData.ugid != LoginManager.ugid)
        {
            SetPeerButtonVisibility(profileData);
        }
        else
        {
            SetPersonalButtonVisibility();
        }
    }


    void PopulateXp(PlayerForceFactorResponse playerForceFactorResponse)
    {
        _data.playerForceFactorResponse = playerForceFactorResponse;
        // Example: a level 7 player with 150 of 400 XP shows "LEVEL 7", a fill equal to
        // targetRatio, and "150/400 XP".
        _components.levelLabel.text = string.Format("LEVEL {0}", playerForceFactorResponse.player.level);
        _components.levelFillImage.fillAmount = playerForceFactorResponse.player.targetRatio;
        // A target_xp of 0 means there is no next level to show, so the max-level text replaces
        // the XP fraction.
        _components.levelProgressLabel.text =
            playerForceFactorResponse.player.target_xp == 0
                ? $"MAX LEVEL ACHIEVED!"
                : $"{playerForceFactorResponse.player.progressedXP}/{playerForceFactorResponse.player.target_xp} XP";
    }


    /// <summary>
    /// Called only for the local player's own force factor; ffLevelUp is passed on to the cache so
    /// it can tell a level-up refresh from a normal one.
    /// </summary>
    void RefreshLocalProgression(PlayerForceFactorResponse playerForceFactorResponse, bool ffLevelUp = false)
    {
        FFUserPropLevel(playerForceFactorResponse.player.level);
        SingleMonoBehaviourAuto<PersonalProfileWidget>.instance.Populate(playerForceFactorResponse);
        ProgressionDataManager.CacheLocalPlayerForceFactorResponse(playerForceFactorResponse, ffLevelUp);

        // When the new-user flow reports itself finished, this refresh is where it gets exited.
        if (PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished)
        {
            PersistantSingletonMonobehaviour<NUXManager>.instance.Exit();
        }
    }


    /// <summary>
    /// Static so the level-up handler can call it; it sets a Firebase Analytics user property to
    /// the level as text and does nothing when UGen reports Firebase as disabled.
    /// </summary>
    static void FFUserPropLevel(int level)
    {
        if (UGen.firebaseDisabled) return;
        FirebaseAnalytics.SetUserProperty("ugid", level.ToString());
    }


    /// <summary>
    /// Fetches the local player's metrics to attach a time total to the level-up analytics event;
    /// the error handler is empty, so the event is logged only if the request succeeds.
    /// </summary>
    void FFLevelUp(int level)
    {
        Server.Send(
            $"player/{LoginManager.ugid}/metrics",
            successHandler: (PlayerMetricsResponse data) =>
            {
                var playDef = ProgressionDataManager.GetMetricDefinitionByMetric(ProgressionMetric.TimeSpentPlaying);
                var buildDef = ProgressionDataManager.GetMetricDefinitionByMetric(ProgressionMetric.TimeSpentPlaying);
                
                // Array.Find returns null when no metric has the matching definition id, and the
                // null checks below count that case as zero time.
                var playTimeMetric = Array.Find(data.metrics, m => m.definition.id == playDef.id);
                var buildTimeMetric = Array.Find(data.metrics, m => m.definition.id == buildDef.id);
                
                var time = 0;
                time += playTimeMetric == null ? 0 : playTimeMetric.lifetime;
                time += buildTimeMetric == null ? 0 : buildTimeMetric.lifetime;
                
                // Logs the new level together with the summed lifetime values.
                UGen.GALogEvent(AnalyticsEvent.FFLevelUp,
                    ("Level", level),
                    ("Time", time)
                );
            },
            errorHandler: (ErrorMap errorMap) => { }
            );
    }


    /// <summary>
    /// Called for the personal profile only, so that server level-up messages refresh this view and
    /// local progression.
    /// </summary>
    internal void InitPersonalView()
    {
        BindLevelChangeContextMessage();
    }


    /// <summary>
    /// Rebuilds the stat rows when none exist or when their count differs from the response;
    /// otherwise it repopulates the existing rows in place by index.
    /// </summary>
    void PopulateStats(PlayerMetricsResponse.Metric[] metrics)
    {
        // Example: a first response of 5 metrics with 4 viewable creates 4 rows; a later response
        // of 5 metrics no longer matches those 4 rows, so the rows are destroyed and rebuilt.
        bool clear = _components.profileStats.Count == 0;

        if (!clear && _components.profileStats.Count != metrics.Length)
        {
            clear = true;
            ClearStats();
        }

        if (clear)
        {
            foreach (var metric in metrics)
            {
                // In the rebuild path, metrics that lack a definition or meta, or are not marked
                // viewable, are skipped, so the row count can be lower than metrics.Length.
                if (metric != null && metric.definition != null && metric.definition.meta != null && metric.definition.meta.viewable)
                {
                    CreateStat(metric, null);
                }
            }
        }
        else
        {
            for (int i = 0; i < metrics.Length; i++)
            {
                // In the reuse path, row i is repopulated from metric i, which relies on the row
                // order matching the metric order of the response.
                if (metrics[i].definition.meta.viewable)
                {
                    CreateStat(metrics[i], _components.profileStats[i]);
                }
            }
        }


        // Forces a layout rebuild of this view's hierarchy so new or resized rows are laid out at
        // once.
        SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive((RectTransform)transform);
    }


    /// <summary>
    /// Passing null creates a new row from the prefab and appends it to profileStats; passing an
    /// existing row just repopulates it.
    /// </summary>
    void CreateStat(PlayerMetricsResponse.Metric metric, ProfileStat profileStat)
    {
        if (profileStat == null)
        {
            // Instantiate with worldPositionStays set to false keeps the prefab's local layout
            // under the container.
            profileStat = Instantiate(_prefabs.profileStat.gameObject, _components.statContainer, false).
                GetComponent<ProfileStat>();
            _components.profileStats.Add(profileStat);
        }

        profileStat.Populate(metric, _data.profileStatData);
    }


    /// <summary>
    /// Destroys each row's GameObject and empties the list so the next CreateStat calls start a
    /// fresh set.
    /// </summary>
    void ClearStats()
    {
        foreach (var profileStat in _components.profileStats)
        {
            Destroy(profileStat.gameObject);
        }

        _components.profileStats.Clear();
    }


    /// <summary>
    /// Only the filter that matches the scope gets the selected colors and the others get the
    /// unselected ones; a scope that matches none of the three leaves all of them unselected.
    /// </summary>
    void SetFilterSelectionColor(ProfileViewStatScope profileViewStatScope)
    {
        var selectedDay = profileViewStatScope == ProfileViewStatScope.Day;
        _components.filterDayLabel.color = selectedDay ? _data.selectedFilterLabelColor : _data.unselectedFilterLabelColor;
        _components.filterDayImage.color = selectedDay ? _data.selectedFilterColor : _data.unselectedFilterColor;
        
        var selectedWeek = profileViewStatScope == ProfileViewStatScope.Week;
        _components.filterWeekLabel.color = selectedWeek ? _data.selectedFilterLabelColor : _data.unselectedFilterLabelColor;
        _components.filterWeekImage.color = selectedWeek ? _data.selectedFilterColor : _data.unselectedFilterColor;
        
        var selectedLifetime = profileViewStatScope == ProfileViewStatScope.Lifetime;
        _components.filterLifetimeLabel.color = selectedLifetime ? _data.selectedFilterLabelColor : _data.unselectedFilterLabelColor;
        _components.filterLifetimeImage.color = selectedLifetime ? _data.selectedFilterColor : _data.unselectedFilterColor;
    }
    
    
    /// <summary>
    /// Turns the scroll distance into an overlay alpha through the curve.
    /// </summary>
    void UpdateScrollFade()
    {
        var scrollColor = _components.scrollImage.color;

        // Keeps the division below from using a zero range.
        if (_data.scrollfadeRange == 0)
        {
            _data.scrollfadeRange = 1;
        }

        // One minus the normalized position, times the content height, approximates the pixels
        // scrolled from the top. Example: content 800 high, scrolled to 0.5, with a range of 200,
        // gives 0.5 × 800 / 200 = 2 as the curve input; at the top the input is 0.
        scrollColor.a = _data.scrollFadeAlphaOverScrollRange.
            Evaluate((1 - _components.scrollRect.verticalNormalizedPosition) * _components.scrollRect.content.sizeDelta.y / _data.scrollfadeRange);
        _components.scrollImage.color = scrollColor;
    }
    
    
    void PopulatePlayer(PlayerResponse playerResponse)
    {
        // The server's name replaces the one Populate set from the profile data.
        _components.nameLabel.text = playerResponse.player.name;

        // Don't show player ID for ppl other than the owner of the account
        if (_data.profileData.ugid == LoginManager.ugid && _components.playerIdLabel != null)
        {
            // Example: a suffix of "eu-1" and a ugid of 42 show "ID: eu1-42"; the ugid comes from
            // LoginManager.user, which is the viewed player here because of the condition above.
            string serverReadableID = Server.serverSuffix.Replace("-", "");
            serverReadableID += "-";
            _components.playerIdLabel.text = "ID: " + serverReadableID + LoginManager.user.ugid.ToString();
        }

        // When the response has no characters, the avatars are left as they were.
        if (playerResponse.characters.Length > 0)
        {
            var model = AvatarOutfitData.PackData(playerResponse.characters[0].appearance);

            // A first packed appearance value of 1 selects the male avatar; any other value
            // selects the female one.
            var playerAvatar = model[0] == 1
                ? _components.malePlayerAvatar
                : _components.femalePlayerAvatar;

            // Activates only the chosen avatar, so the other one is hidden.
            _components.malePlayerAvatar.gameObject.SetActive(playerAvatar == _components.malePlayerAvatar);
            _components.femalePlayerAvatar.gameObject.SetActive(playerAvatar == _components.femalePlayerAvatar);

            playerAvatar.UpdateAvatar(playerResponse.player.ugid, model, string.Empty, true);
            // The Animator is looked up after UpdateAvatar and then given the intro trigger.
            _components.avatarAnimator = playerAvatar.GetComponentInChildren<Animator>();
            _components.avatarAnimator.SetTrigger(_data.animationTriggerIntro);

            // Runs after UpdateAvatar, so the shader swap applies to the avatar as just updated.
            CorrectAvatarMaterialShaders();

        }
    }


    /// <summary>
    /// GetComponentsInChildren is called without includeInactive, so renderers under the avatar
    /// hidden in PopulatePlayer are not collected; the rest get avatarShader.
    /// </summary>
    void CorrectAvatarMaterialShaders()
    {
        List<SkinnedMeshRenderer> skinnedMeshRenderers = new List<SkinnedMeshRenderer>();

        var smrs = _components.malePlayerAvatar.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        skinnedMeshRenderers.AddRange(smrs);

        smrs = _components.femalePlayerAvatar.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        skinnedMeshRenderers.AddRange(smrs);

        foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
        {
            // Renderer.material gives each renderer its own material instance, so the shared
            // material asset keeps its shader.
            skinnedMeshRenderer.material.shader = _components.avatarShader;
        }
    }


    /// <summary>
    /// Waits 15 seconds, then sends the dance trigger to the animator that PopulatePlayer stored.
    /// </summary>
    IEnumerator DelayDance()
    {
        yield return new WaitForSeconds(15);
        
        _components.avatarAnimator.SetTrigger(_data.animationTriggerDance);
    }


    /// <summary>
    /// The personal profile has no friend buttons to decide, so only the account link controls are
    /// updated.
    /// </summary>
    void SetPersonalButtonVisibility()
    {
        SetPlatformDependantComponents();
    }

	void SetPlatformDependantComponents()
	{
		// Passes true, so the Google Play color, icon and caption are the ones applied.
		UpdateNativePlatformData(true);
	}
	
	/// <summary>
	/// Hides each account link element that is assigned and skips the unassigned ones.
	/// </summary>
	void DisableLinkAccountButton()
	{
        if (_components != null)
        {
            if (_components.linkNativePlatformBackgroundImage != null) _components.linkNativePlatformBackgroundImage.SetActive(false);
            if (_components.linkNativePlatformIcon != null) _components.linkNativePlatformIcon.SetActive(false);
            if (_components.linkNativePlatformText != null) _components.linkNativePlatformText.SetActive(false);
            if (_components.accountLinkingInfoContianer != null) _components.accountLinkingInfoContianer.SetActive(false);
        }
    }
	
	void UpdateNativePlatformData(bool isGoogleNativePlatform)
	{
		// An account that is already linked needs no link prompt, so all link controls are hidden
		// and nothing else is set.
		if (LoginManager.linkedToNativeAccount)
        {
            DisableLinkAccountButton();
            return;
        }

        if (_components != null)
        {
            // When the account is not linked, the background color, icon sprite and caption follow
            // isGoogleNativePlatform, and the info container stays visible.
            bool isLinkedToNativePlatform = LoginManager.linkedToNativeAccount;

            if (_components.linkNativePlatformBackgroundImage != null)
            {
                if (isLinkedToNativePlatform)
                {
                    _components.linkNativePlatformBackgroundImage.color = _data.accountLinkedColor;
                }
                else
                {
                    _components.linkNativePlatformBackgroundImage.color = isGoogleNativePlatform
                        ? _data.linkGoogleColor
                        : _data.linkGameCenterColor;
                }
            }

            if (_components.linkNativePlatformIcon != null)
            {
                if (isLinkedToNativePlatform)
                {
                    _components.linkNativePlatformIcon.SetActive(false);
                }
                else
                {
                    _components.linkNativePlatformIcon.sprite = isGoogleNativePlatform
                    ? _data.linkGoogleIconSprite
                    : _data.linkGameCenterSprite;
                }
            }

            if (_components.linkNativePlatformText != null)
            {
                if (isLinkedToNativePlatform)
                {
                    _components.linkNativePlatformText.SetText(_data.accountLinkedText);
                }
                else
                {
                    _components.linkNativePlatformText.SetText(isGoogleNativePlatform
                    ? _data.linkGoogleText
                    : _data.linkGameCenterText);
                }
            }

            if (_components.accountLinkingInfoContianer != null)
            {
                _components.accountLinkingInfoContianer.SetActive(!isLinkedToNativePlatform);
            }
        }
	}

    /// <summary>
    /// Refreshes the link controls first and then forces the background and info container to
    /// value, so this call's visibility overrides the refresh.
    /// </summary>
    void SetNativeLinkedState(bool value)
    {
        SetPlatformDependantComponents();
        _components.linkNativePlatformBackgroundImage.SetActive(value);
        _components.accountLinkingInfoContianer.SetActive(value);
    }

    /// <summary>
    /// Decides which peer action buttons show, once an async status lookup for that player returns.
    /// </summary>
    void SetPeerButtonVisibility(ProfileData profileData)
    {
        int ugid = profileData.ugid;
        
        // The local player's own profile gets no peer buttons.
        if (ugid == LoginManager.ugid) return;

        // The buttons are set inside the callback, so they keep their previous states until the
        // status arrives.
        BellaRenFirebase.GetStatusAsync(ugid, (_1, status) =>
        {
            BellaRenChat.GetProxy(ugid);
            
            // being online is unique to being in a Party and being in an Instance
            bool isOnline = status.isOnline;
            
            // mutual friends have status info
            bool isFriend = profileData.isFriend;
            
            // being in an outpost and in the same outpost is unique
            bool isInFriendsOutpost = StartModeHelper.IsOutpost(status.startMode);

            // don't like this but have to default to it being that's friend is in-game with you
            bool isInFriendsGame = StartModeHelper.IsMatch(status.startMode) && !StartModeHelper.IsRaceChallenge(status.startMode);
            
            bool isInFriendsInstance = false;
            
            // Scans the current Photon room for the profile's player; a nonzero party id on that
            // player means they share our room as part of a party.
            bool isInFriendsParty = false;
            // check to see if player is in party or just has it like we usually do
            if (PhotonNetwork.InRoom) {
	            // Copies the room player list before iterating over it.
	            List<Player> roomPlayers = new List<Player>(NetworkManager.roomPlayers);

	            int count = roomPlayers.Count;

	            for (int i = 0; i < count; ++i)
	            {
		            Player player = roomPlayers[i];

		            if (ugid == PhotonProps.GetUGID(player))
		            {
			            // this means the client in question is in the party we are in, right now
			            isInFriendsParty = PhotonProps.GetPartyId(player) != 0;
			            break;
		            }
	            }
            }

            
            // isAway and isInFriendsLab come from NetworkManager and GameStateManager and describe
            // the local player's own state, not the peer's.
            bool isAway = NetworkManager.isPreLobby;
            bool inRace = false;

            bool isInFriendsLab = GameStateManager.isStateConstruction;
            
            var lobbyName = "";

            // Invite shows when the peer is not already in our room's party and either we have no
            // party, or we lead a party that lacks this player and still has room.
            bool showInviteToPartyOption = !isInFriendsParty && (!PartyManager.instance.PartyExists
                                                                 || (PartyManager.instance.PartyExists && PartyManager.instance.LeaderUgid == LoginManager.ugid && !PartyManager.instance.HasMember(_data.profileData.ugid) && !PartyManager.instance.IsFull));
            
            // For a friend who is not away, not in a race and not in the lab, the buttons fall
            // back to the friend defaults after the branches below.
            if (isFriend)
            {
	            // SetButtonActiveStates takes add, report, remove, joinGame, joinInstance,
	            // cancelRequest, inviteToGroup in that order; in every friend case add is off and
	            // report and remove are on.
	            if (isAway)
	            {
		            if (!isOnline)
		            {
			            SetButtonActiveStates(false,true,true,false,false,false,showInviteToPartyOption);
			            return;
		            }
                    
                    // While we are away, a friend in an outpost gets the join-instance option and
                    // a friend in a non-race match gets join-game; other cases show neither.
                    if (isInFriendsOutpost)
                    {
                        SetButtonActiveStates(false,true,true,false,true,false,showInviteToPartyOption);
                        return;
                    }

		            if (isInFriendsInstance)
		            {
			            // if we are away and in a different instance, just show person is offline, despite how it really is.
				        SetButtonActiveStates(false,true,true,false,false,false,showInviteToPartyOption);
			            return;
		            }

		            if (isInFriendsGame)
		            {
			            SetButtonActiveStates(false,true,true,true,false,false,showInviteToPartyOption);
			            return;
		            }

		            // default to offline, because they are away and in a different game then us.
			        SetButtonActiveStates(false,true,true,false,false,false,showInviteToPartyOption);
		            return;
	            }

	            if (inRace)
	            {
			        SetButtonActiveStates(false,true,true,false,false,false,showInviteToPartyOption);                    
                    return;
	            }

	            if (isInFriendsLab)
	            {
			        SetButtonActiveStates(false,true,true,false,false,false,showInviteToPartyOption);
		            return;
	            }

	            // Example: an online friend in a regular match gets joinGame true and joinInstance
	            // false; the same friend offline gets both false.
	            SetButtonActiveStates(false,true,true,isOnline && isInFriendsGame,isOnline && isInFriendsOutpost,false,showInviteToPartyOption);
            }
            else
            {
                // Non-friends see add unless a request is already pending, in which case the
                // cancel button replaces it; remove stays hidden.
                if (isInFriendsInstance || UGen.IsNullOrEmpty(lobbyName))
                {
                    SetButtonActiveStates(!profileData.pendingRequest, true, false, false, false, profileData.pendingRequest, showInviteToPartyOption);
                }
                else
                {
                    SetButtonActiveStates(!profileData.pendingRequest, true, false, isInFriendsGame, false, profileData.pendingRequest, showInviteToPartyOption);
                }
            }
        });
    }
    
    
    /// <summary>
    /// Applies a computed button set with overrides: join options are cleared during the new-user
    /// flow, the admin buttons follow the admin flag, and the home-base button is hidden.
    /// </summary>
    void SetButtonActiveStates(bool add, bool report, bool remove, bool joinGame, bool joinInstance, bool cancelRequest, bool inviteToGroup)
    {
        if (PersistantSingletonMonobehaviour<NUXManager>.instance.isActive)
        {
            joinGame = false;
            joinInstance = false;
        }
        
        _components.addFriendButton.gameObject.SetActive(add);
                
        _components.cancelFriendRequestButton.gameObject.SetActive(cancelRequest);

        _components.reportButton.gameObject.SetActive(report);

        _components.removeFriendButton.gameObject.SetActive(remove);

        _components.administrateButton.gameObject.SetActive(LoginManager.isAdmin);

        _components.lookUpUser.gameObject.SetActive(LoginManager.isAdmin);

        // Because && binds tighter than ||, this reads (joinGame and not a movement outpost) or
        // joinInstance, so one button serves both kinds of join.
        _components.joinGameButton.gameObject.SetActive(joinGame && !GameStateManager.IsMovementOutpost || joinInstance);

        _components.inviteToGroup.gameObject.SetActive(inviteToGroup);

        // This method hides the home-base button in every case.
        _components.visitHomebaseButton.SetActive(false);
    }

    #endregion


    #region serverInteraction

    /// <summary>
    /// Loads level progress for any profile, but only the local player's response also updates
    /// local progression and caches; errors are ignored and the previous XP display stays.
    /// </summary>
    internal void GetPlayerForceFactor(int ugid, bool ffLevelUp)
    {
        Server.Send(
            $"player/{ugid}/forcefactor",
            successHandler: (PlayerForceFactorResponse data) =>
            {
                PopulateXp(data);

                if (ugid == LoginManager.ugid)
                {
                    RefreshLocalProgression(data, ffLevelUp);
                }
            },
            errorHandler: (ErrorMap errorMap) => { }
        );
    }

    /// <summary>
    /// Fetches metrics for the stat list; on error the existing rows stay as they were.
    /// </summary>
    void GetMetrics(int ugid)
    {
        Server.Send(
            $"player/{ugid}/metrics",
            successHandler: (PlayerMetricsResponse data) =>
            {
                PopulateStats(data.metrics);
            },
            errorHandler: (ErrorMap errorMap) => { }
        );
    }

    /// <summary>
    /// Fetches the player record for the name, ID label and avatar; errors are ignored.
    /// </summary>
    void GetPlayer(int ugid)
    {
        Server.Send(
            $"player/{ugid}",
            successHandler: (PlayerResponse data) =>
            {
                PopulatePlayer(data);
            },
            errorHandler: (ErrorMap errorMap) => { }
        );
    }

    #endregion


    #region subscriptions

    /// <summary>
    /// Checks every global server response for a ForceFactorLevel body and ignores other body
    /// types.
    /// </summary>
    void BindLevelChangeContextMessage()
    {
        ContextServer.RegisterGlobalMessageHandler((ServerResponse response) =>
        {
            if (response.BodyType == Response.ForceFactorLevel)
            {
                // On a level-up it refreshes inventory and marketplace, records analytics,
                // re-evaluates overmap locks, refetches the local force factor with ffLevelUp true
                // so the cache records the level-up, and reloads quest definitions.
                ForceFactorLevel data = response.Body<ForceFactorLevel>().Value;
                
                InventoryManager.UpdateInventory();
                SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
                
                FFUserPropLevel(data.Level);
                FFLevelUp(data.Level);
                ProgressionFeatureManager.DefineOvermapLockStatus();
                GetPlayerForceFactor(LoginManager.ugid, true);
                ProgressionDataManager.QuestsDefinitions();
            }
        });
    }

    #endregion




    #region uiEvents

    public void UE_ShowFilters()
    {
        _components.filterContainer.SetActive(true);
    }
    

    public void UE_HideFilters()
    {
        _components.filterContainer.SetActive(false);
    }
    

    /// <summary>
    /// Each scope handler copies the chosen filter's caption to the main label, recolors the
    /// filters, switches every existing row to that scope and closes the dropdown.
    /// </summary>
    public void UE_StatViewDay()
    {
        _components.filterLabel.text = _components.filterDayLabel.text;

        SetFilterSelectionColor(ProfileViewStatScope.Day);
        
        foreach (var profileStat in _components.profileStats)
        {
            profileStat.ChangeScope(ProfileViewStatScope.Day);
        }
        
        UE_HideFilters();
    }


    public void UE_StatViewWeek()
    {
        _components.filterLabel.text = _components.filterWeekLabel.text;
        
        SetFilterSelectionColor(ProfileViewStatScope.Week);

        foreach (var profileStat in _components.profileStats)
        {
            profileStat.ChangeScope(ProfileViewStatScope.Week);
        }
        
        UE_HideFilters();
    }


    public void UE_StatViewLifetime()
    {
        _components.filterLabel.text = _components.filterLifetimeLabel.text;
        
        SetFilterSelectionColor(ProfileViewStatScope.Lifetime);

        foreach (var profileStat in _components.profileStats)
        {
            profileStat.ChangeScope(ProfileViewStatScope.Lifetime);
        }
        
        UE_HideFilters();
    }
    
    
    /// <summary>
    /// Each social action first pops the peer profile window, then calls the relevant manager with
    /// the stored profile.
    /// </summary>
    public void UE_AddFriend()
    {
        SingleWindow<PeerProfileView>.instance.Pop();
        // The friend request is sent only from inside the young user protection SafeGuard
        // callback.
        YoungUserProtectionManager.instance.SafeGuard(()=>{
            FriendManager.instance.SendRequest(FriendManagerRequestArgs.Create(_data.profileData));
        });
    }


    public void UE_RemoveFriend()
    {
        SingleWindow<PeerProfileView>.instance.Pop();
        FriendManager.instance.RemoveMember(FriendManagerMemberArgs.Create(_data.profileData));
        
    }


    public void UE_CancelRequest()
    {
        SingleWindow<PeerProfileView>.instance.Pop();
        FriendManager.instance.CancelRequest(FriendManagerRequestArgs.Create(_data.profileData));
    }

    public void UE_AddToGroup()
    {
        SingleWindow<PeerProfileView>.instance.Pop();

        PartyManager.instance.SendRequest(PartyManagerRequestArgs.Create(LoginManager.ugid, _data.profileData));
    }
    
    public void UE_VisitHomeBase()
    {
        SingleWindow<PeerProfileView>.instance.Pop();
        // Logs one analytics event for each listed outpost type before the join starts.
        UGen.GALogEventByOutpostType(AnalyticsEvent.SpeedwayFriendVisit, OvermapOutpostType.Movement);
        UGen.GALogEventByOutpostType(AnalyticsEvent.BackyardFriendVisit, OvermapOutpostType.PVP_0);
        UGen.GALogEventByOutpostType(AnalyticsEvent.BackyardFriendVisit, OvermapOutpostType.PVP_1);
        UGen.GALogEventByOutpostType(AnalyticsEvent.BackyardFriendVisit, OvermapOutpostType.PVP_2);
        UGen.GALogEventByOutpostType(AnalyticsEvent.FindersFriendVisit, OvermapOutpostType.Discovery);
        UGen.GALogEventByOutpostType(AnalyticsEvent.CommonsFriendVisit, OvermapOutpostType.Commons);
        
        // The callback shows a notification, with the player's name, that they have not created a
        // Home Base yet.
        SaveLoadManager.JoinPersonalDaldatec(_data.profileData.ugid, (() => {
            SingleModalContent<DialogBox>.instance.OpenNotification($"{_data.profileData.name} has not created a Home Base yet.", null);
        }));
    }


    public void UE_ReportPlayer()
    {
        SingleWindow<PeerProfileView>.instance.Pop();
        UGen.GALogEvent(AnalyticsEvent.Friend_Report);
        // Hides the social window before opening the report flow with the player's ugid and name.
        SingleWindow<SocialManager>.instance.UE_Hide();
        SingleWindow<ReportManager>.instance.ReportPlayer(_data.profileData.ugid, _data.profileData.name);
    }


    public void UE_JoinGame()
    {
        SingleWindow<PeerProfileView>.instance.Pop();
        // Joins the peer's instance using the stored profile, then logs the teleport event.
        SocialServer.JoinInstance(_data.profileData);
        UGen.GALogEvent(AnalyticsEvent.TeleportToFriend);
    }


    /// <summary>
    /// The admin tools take the profile's ugid; their buttons show only for admins.
    /// </summary>
    public void UE_AdministrateUser()
    {
        BanningAdminTool.instance.Show(_data.profileData.ugid);
    }
    
    
    public void UE_LookUpUser()
    {
        SearchingAdminTool.instance.Show(_data.profileData.ugid);
    }

	/// <summary>
	/// The link controls are shown before the coroutine starts; the success callback syncs the
	/// AccountLinked metric, the failure callback hides the controls again, and both then refresh
	/// the link controls.
	/// </summary>
	public void UE_LinkNativeAccount()
    {
        // Use this for visual indication while coroutine is running
        SetNativeLinkedState(true);

        // Include a callback function parameter to re-update the button state based on the respective requests
        LoginManager.instance.NativeAccountLinkCoroutine(() =>
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.AccountLinked);
            SetPlatformDependantComponents();
        }, () =>
        {
            SetNativeLinkedState(false);
            SetPlatformDependantComponents();
        }).Start();
    }
    
    
    /// <summary>
    /// With enough crystals or a free rename, opens the name change screen and asks it to return to
    /// the profile on close; otherwise opens the crystal purchase.
    /// </summary>
    public void UE_RenamePlayer()
    {
        if (MarketplaceController.instance.currencyPurchaseModal.nameChangeDisplay.hasEnoughCrystals ||
            MarketplaceController.instance.currencyPurchaseModal.nameChangeDisplay.hasFreeRename)
        {
            NameChangeScreen.instance.showProfileOnClose = true;
            NameChangeScreen.instance.Push(false);
        }
        else
        {
            MarketplaceController.instance.OpenCrystalsPurchase();
        }
    }

    #endregion
}
