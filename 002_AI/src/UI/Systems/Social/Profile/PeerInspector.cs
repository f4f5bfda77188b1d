/*
 * A single-instance window that shows another player's profile along with the actions available
 * for that player. Init instantiates three profile views (friend, pending and recent player). Show
 * activates the view that matches the player's relationship, stores the profile, and pushes the
 * window. It then fetches the player's live status asynchronously, and that status drives the
 * level text, the home base indicator and which buttons are visible. The button handlers mostly
 * pop this window and hand profileData to the friend, report, join or kick services.
 */
using System;
using TMPro;
using u;
using EvviNex;
using UI.Systems.Social.Chat;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Profile {
    internal sealed class PeerInspector : SingleWindow<PeerInspector> {

        /// <summary>
        /// This is the profile currently on display. Every button handler reads it, so it is set in
        /// Show before any handler can run.
        /// </summary>
        internal ProfileData profileData;

        [SerializeField] private Components _components;
        [SerializeField] private Prefabs _prefabs;

        [Serializable] private struct Prefabs {
            [SerializeField] internal Friends.Friend friend;
            [SerializeField] internal Friends.Friend pending;
            [SerializeField] internal Friends.RecentPlayer recentPlayer;
        }

        [Serializable] private struct Components {
            [SerializeField] internal GameObject container;
            [SerializeField] internal RectTransform profileViewContainer;

            [SerializeField] internal Button pokeButton;
            [SerializeField] internal Button addFriendButton;
            [SerializeField] internal Button cancelRequestButton;
            [SerializeField] internal Button reportButton;
            [SerializeField] internal Button removeButton;
            [SerializeField] internal Button messageButton;
            [SerializeField] internal Button mailButton;
            [SerializeField] internal Button kickButton;
            [SerializeField] internal Button joinGameButton;
            [SerializeField] internal Button joinInstanceButton;
            [SerializeField] internal Button visitHomeBase;
            [SerializeField] internal Button moreButton;

            [SerializeField] internal GameObject moreMenuContainer;

            [SerializeField] internal TextMeshProUGUI gameLevelTitle;
            [SerializeField] internal TextMeshProUGUI instanceLevelTitle;

            [SerializeField] internal Graphic homeBaseBG;
            [SerializeField] internal GameObject homeBaseClosed;

            [SerializeField] internal Color hbOpenColor, hbClosedColor, hbLoadingColor;
            /// <summary>
            /// These three references are filled at runtime by CreateBaseProfileViews rather than
            /// serialized, so they are null until Init has run.
            /// </summary>
            internal Friends.Friend friend;
            internal Friends.Friend pending;
            internal Friends.RecentPlayer recentPlayer;
        }

        protected override void Awake() {
            base.Awake();
        }

        /// <summary>
        /// Pop also hides the container, because of the override below.
        /// </summary>
        public void UE_Hide() {
            Pop();
        }

        public void UE_ToggleMoreContainer() {
            ToggleMoreMenuContainer();
        }
        public void UE_ViewForceFactor() {
            // This callback runs when the ForceFactor peer view finishes. By default it reopens
            // this inspector. The lambdas read the profileData field when they run, not when they
            // are created.
            Action onComplete = () => Show(profileData);
            // When the social window is active on the Friends or Recent tab, finishing returns to
            // that list instead of this inspector. Other tabs keep the default.
            if (SingleWindow<SocialManager>.instance.IsActive) {
                switch (SingleWindow<SocialManager>.instance.tab) {
                    case SocialManager.Tab.Friends:
                        onComplete = () => SingleWindow<SocialManager>.instance.ShowFriendsList();
                        break;
                    case SocialManager.Tab.Recent:
                        onComplete = () => SingleWindow<SocialManager>.instance.ShowRecentPlayers();
                        break;
                }
            }
            // This check comes last, so an active general chat overrides the tab choice above. In
            // that case the inspector reopens and the chat object is switched back on, since
            // PopAll and hiding the social window happen right after.
            if (SingleWindow<ChatManager>.instance.GetGeneralChat().isActiveAndEnabled) {
                onComplete = () => {
                    Show(profileData);
                    SingleWindow<ChatManager>.instance.GetGeneralChat().gameObject.SetActive(true);
                };
            }
            PopAll();
            SingleWindow<SocialManager>.instance.UE_Hide();
            SingleWindow<ForceFactorPeerView>.instance.Show(profileData.ugid, onComplete);
        }
        public void UE_AddFriend() {
            Pop();
            // The friend request is passed as a callback to SafeGuard rather than sent directly,
            // so whether and when it is sent depends on that manager.
            SingleWindow<YoungUserProtectionManager>.instance.SafeGuard(() => {
                AddFriend();
            });
        }
        public void UE_CancelRequest() {
            Pop();
            FriendManager.instance.CancelRequest(FriendManagerRequestArgs.Create(profileData));
        }
        public void UE_RemoveFriend() {
            Pop();
            FriendManager.instance.RemoveMember(FriendManagerMemberArgs.Create(profileData));
        }
        public void UE_Message() {
        }
        public void UE_Report() {
            UGen.GALogEvent("Friend_Report");
            Pop();
            SingleWindow<SocialManager>.instance.UE_Hide();
            SingleWindow<ReportManager>.instance.ReportPlayer(profileData.ugid, profileData.name);
        }
        public void UE_Poke() {
            Pop();
        }
        public void UE_JoinGame() {
            PopAll();
            FriendManager.JoinGame(profileData.ugid);
            // The MatchJoinFriend event is logged only when NetworkManager.isPersonalDaldatec is
            // false.
            UGen.GALogEventWithCondition("MatchJoinFriend", !NetworkManager.isPersonalDaldatec);
        }
        public void UE_JoinInstance() {
            PopAll();
            FriendManager.JoinInstance(profileData);
            SingleWindow<SocialManager>.instance.Pop();

            UGen.GALogEvent("TeleportToFriend");
            UGen.GALogEvent("GoToFriendOutposts");
        }

        public void UE_VisitHomeBase() {
            // The second argument runs when the player has no home base. It tells the local user
            // so in a dialog.
            SaveLoadManager.JoinPersonalDaldatec(
                profileData.ugid,
                () => SingleModalContent<DialogBox>.instance.OpenNotification(profileData.name + " has not created a Home Base yet.")
            );
        }

        public void UE_KickUser() {
            // The kick only happens after confirmation in a dialog. Even then it is sent only if
            // the local user is an admin at the moment of confirming.
            SingleModalContent<DialogBox>.instance.Open(
                "Kick user?", ()=> {
                    Pop();
                    if (LoginManager.isAdmin) {
                        SocialServer.Kick(profileData.ugid, "an unspecified reason");
                    }
                },
                "Kick"
            );
        }
        internal void Show(ProfileData profileData) {
            // The local player's own profile is never shown here, and nothing opens while the
            // overmap is visible. In both cases the method returns before any UI or analytics is
            // touched.
            if (profileData.ugid == LoginManager.ugid) return;
            if (OvermapManager.IsOverMapVisible) return;

            UGen.GALogEvent("Friend_TapProfile");

            ShowProfileView(profileData);

            _components.container.SetActive(true);
            // This is assigned before SetButtonStates because SetButtonActiveStates reads the
            // field, not the parameter, for its wall-name check.
            this.profileData = profileData;
            // The more menu is closed on each Show, so it never carries over from the previous
            // profile.
            SetMoreMenuContainerState(false);
            SetButtonStates(profileData);
            Push(false);
        }

        public override void Init(){
            base.Init();
            CreateBaseProfileViews();
        }

        public override void Push(bool isModal = false){
            base.Push(isModal);
        }

        public override void Pop(){
            // The base class pops the window from the stack, and the container is then hidden as
            // well.
            base.Pop();
            Hide();
        }

        public override void OnEscapeBack(){
            base.OnEscapeBack();
        }
        internal void Hide() {
            _components.container.SetActive(false);
        }

        private void ShowProfileView(ProfileData profileData) {
            // The activation flags mirror the populate order below: friend if isFriend, pending if
            // a request is pending, and the recent player view otherwise.
            _components.friend.gameObject.SetActive(profileData.isFriend);
            _components.recentPlayer.gameObject.SetActive(!profileData.isFriend && !profileData.pendingRequest);
            _components.pending.gameObject.SetActive(profileData.pendingRequest);

            if(profileData.isFriend) {
                _components.friend.Populate(profileData);
                return;
            }
            if(profileData.pendingRequest) {
                _components.pending.Populate(profileData);
                return;
            }
            _components.recentPlayer.Populate(profileData);
        }

        private void CreateBaseProfileViews() {
            // Each prefab is cloned under profileViewContainer, reset to unit scale and a reset
            // rect, and left inactive until ShowProfileView picks it. The cast requires the prefab
            // root to carry a RectTransform, otherwise it throws InvalidCastException.
            var friend = Instantiate(_prefabs.friend.gameObject, _components.profileViewContainer);
            var friendRT = (RectTransform)friend.transform;
            friendRT.localScale = Vector3.one;
            friendRT.ResetRectTransform();
            friend.SetActive(false);
            _components.friend = friend.GetComponent<Friends.Friend>();

            var recentPlayer = Instantiate(_prefabs.recentPlayer.gameObject, _components.profileViewContainer);
            var recentPlayerRT = (RectTransform)recentPlayer.transform;
            recentPlayerRT.localScale = Vector3.one;
            recentPlayerRT.ResetRectTransform();
            recentPlayer.SetActive(false);
            _components.recentPlayer = recentPlayer.GetComponent<Friends.RecentPlayer>();

            var pending = Instantiate(_prefabs.pending.gameObject, _components.profileViewContainer);
            var pendingRT = (RectTransform)pending.transform;
            pendingRT.localScale = Vector3.one;
            pendingRT.ResetRectTransform();
            pending.SetActive(false);
            _components.pending = pending.GetComponent<Friends.Friend>();
        }

        private void AddFriend() {
            FriendManager.instance.SendRequest(FriendManagerRequestArgs.Create(profileData));
        }

        /// <summary>
        /// An open home base gets the open colour, an enabled visit button and a hidden closed
        /// marker. A closed one gets the closed colour and shows the marker.
        /// </summary>
        private void ToggleHomeBase(bool isOpen) {
            if(isOpen) {
                _components.visitHomeBase.enabled = true;
                _components.homeBaseBG.color = _components.hbOpenColor;
                _components.homeBaseClosed.SetActive(false);
            } else {
                _components.homeBaseBG.color = _components.hbClosedColor;
                _components.homeBaseClosed.SetActive(true);
            }
        }
        private void SetButtonStates(ProfileData profileData) {
            // Everything below runs when the status arrives, which can be after Show has returned.
            // It uses the profileData captured for this call for its own checks and the level
            // text.
            BellaRenFirebase.GetStatusAsync(profileData.ugid, (ugid, status) => {
                var character = PlayerCharacter.GetByUgid(ugid);
                var proxy = BellaRenChat.GetProxy(ugid);      

                SetLevelText(profileData, status);

                bool isFriend = profileData.isFriend;
                bool isOnline = status.isOnline;
                bool isOutpost = StartModeHelper.IsOutpost(status.startMode);
                // Race challenges count as matches for StartModeHelper but are excluded here, so a
                // friend in one does not get a join game button.
                bool isMatch = StartModeHelper.IsMatch(status.startMode) && !StartModeHelper.IsRaceChallenge(status.startMode);
                bool isPlayground = false;
                bool isPreLobby = NetworkManager.isPreLobby;
                bool isPlaygroundOrDaldatec = false;
                bool isConstructOrDaldatec = GameStateManager.isStateConstruction;
                string proxyName = "";
                
                // The home base indicator shows the loading colour with the visit button disabled
                // until the lookup below reports back. A public base then shows as open, while a
                // private base or a failed lookup shows as closed.
                _components.homeBaseBG.color = _components.hbLoadingColor;
                _components.visitHomeBase.enabled = false;
                _components.homeBaseClosed.SetActive(false);
                SaveLoadManager.GetPersonalDaldatecByOwnewrNoCache(ugid, (lr) => {
                    ToggleHomeBase(!lr.isPrivate);
                }, () => {
                    ToggleHomeBase(false);
                });

                // A friend outside the pre-lobby that matches neither later branch gets report
                // and remove only.
                if(isFriend) {
                    if (isPreLobby) {
                        // Inside the pre-lobby, a friend who is offline gets report and remove
                        // only. A friend in an outpost also gets join instance, and a friend in a
                        // non-race match also gets join game.
                        if (!isOnline) {
                            SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: false, cancelRequest: false);
                        } else if (isOutpost) {
                            SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: true, cancelRequest: false);
                        } else if (isPlayground) {
                            SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: false, cancelRequest: false);
                        } else if (isMatch) {
                            SetButtonActiveStates(add: false, report: true, remove: true, joinGame: true, joinInstance: false, cancelRequest: false);
                        } else {
                            SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: false, cancelRequest: false);
                        }
                    } else if (isPlaygroundOrDaldatec) {
                        SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: false, cancelRequest: false);
                    } else if (isConstructOrDaldatec) {
                        SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: false, cancelRequest: false);
                    } else {
                        SetButtonActiveStates(add: false, report: true, remove: true, joinGame: false, joinInstance: false, cancelRequest: false);
                    }
                } else {
                    // For non-friends, add friend shows unless a request is already pending, and
                    // cancel request shows only when one is. For example, with pendingRequest
                    // true, add is hidden, cancel and report are visible, and remove is hidden.
                    if (isPlayground || string.IsNullOrEmpty(proxyName)) {
                        SetButtonActiveStates(!profileData.pendingRequest, true, false, false, false, profileData.pendingRequest);
                    } else {
                        SetButtonActiveStates(!profileData.pendingRequest, true, false, isMatch, false, profileData.pendingRequest);
                    }
                }

                // Both the poke and the add friend buttons stay visible but become
                // non-interactable when this player was recently poked.
                SetButtonInteractableStates(!profileData.recentlyPoked, !profileData.recentlyPoked);
            });
        }

        private void SetButtonActiveStates(bool add, bool report, bool remove, bool joinGame, bool joinInstance, bool cancelRequest) {
            // While the new-user experience is active, both join buttons are forced off whatever
            // the caller asked for.
            if (NUXManager.instance.isActive) {
                joinGame = false;
                joinInstance = false;
            }
            _components.addFriendButton.gameObject.SetActive(add);
            _components.cancelRequestButton.gameObject.SetActive(cancelRequest);

            // Profiles whose name contains "ugw_" never get a report button, even when the caller
            // requested one.
            bool isWall = profileData.name.Contains("ugw_");
            report = report && !isWall;
            
            _components.reportButton.gameObject.SetActive(report);
            _components.removeButton.gameObject.SetActive(remove);

            // The message and mail buttons are optional in the inspector, so they are
            // null-checked. The kick button is required, and all three appear only for admins.
            if (_components.messageButton != null) _components.messageButton.gameObject.SetActive(LoginManager.isAdmin);
            if (_components.mailButton != null) _components.mailButton.gameObject.SetActive(LoginManager.isAdmin);
            _components.kickButton.gameObject.SetActive(LoginManager.isAdmin);
            
            // Join game is also suppressed while GameStateManager.IsMovementOutpost holds.
            _components.joinGameButton.gameObject.SetActive(joinGame && !GameStateManager.IsMovementOutpost);
            _components.joinInstanceButton.gameObject.SetActive(joinInstance);
            // The more button is shown only if report or remove is still visible after the
            // adjustments above.
            _components.moreButton.gameObject.SetActive(report || remove);

            _components.visitHomeBase.gameObject.SetActive(false);
        }

        private void SetButtonInteractableStates(bool poke, bool add) {
            _components.pokeButton.interactable = poke;
            _components.addFriendButton.interactable = add;
        }
        internal void ToggleMoreMenuContainer() {
            // This flips the current state of the more menu, so two calls leave it as it was.
            var containerActive = _components.moreMenuContainer.activeSelf;
            SetMoreMenuContainerState(!containerActive);
        }

        internal void SetMoreMenuContainerState(bool state) {
            _components.moreMenuContainer.SetActive(state);
        }

        private void SetLevelText(ProfileData profileData, BellaRenFirebase.PlayerInfo.Status status) {
            string simpleType = "";
            // Outposts are checked first, then playgrounds, then matches. Any other start mode
            // leaves both titles empty. For an outpost, the title is "Hanging out " followed by
            // the name BellaRenChat returns for the outpost instance.
            if (StartModeHelper.IsOutpost(status.startMode)) {
                simpleType = $"Hanging out {BellaRenChat.GetNameById(status.outpostInstance)}";
            } else if (StartModeHelper.IsPlayground(status.startMode)) {
                simpleType = "Playing Playground";
            } else if (StartModeHelper.IsMatch(status.startMode)) {
                simpleType = "Playing Quickmatch";
            }

            // Both title labels always receive the same text.
            _components.gameLevelTitle.text = simpleType;
            _components.instanceLevelTitle.text = simpleType;
        }
    }
}
