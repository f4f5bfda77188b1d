/*
 * Context menu for one chosen chat message: Select loads the sender's profile, then records the
 * message, shows the menu panel, pushes the window and fires onSelect, while the UE_ handlers
 * wired to buttons act on the recorded message and close the menu. The recorded message is shared
 * state set only inside the profile callback, so the actions rely on that callback having run.
 * Closing goes through Pop, which also clears the selection while the panel is visible, or
 * straight through Deselect.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using PrivacyManager = UI.Systems.Social.Privacy.PrivacyManager;
using ProfileData = UI.Systems.Social.Profile.ProfileData;

namespace UI.Systems.Social.Chat
{
    internal sealed class ChatMessageSelectionHelper : BellaRenSingleBaseWindow<ChatMessageSelectionHelper>
    {
        [System.Serializable]
        private struct Events
        {
            [Header("Helper Actions")]
            [SerializeField] internal UnityEvent onSelect;
            [SerializeField] internal UnityEvent onDeselect;

            [Space(15)]
            [Header("Message Actions")]
            [SerializeField] internal UnityEvent onDeleteMessage;
            [SerializeField] internal UnityEvent onCopyMessage;
            [SerializeField] internal UnityEvent onReportMessage;
            [SerializeField] internal UnityEvent onBlockMessageSender;
        }

        [SerializeField] private RectTransform _container;

        [Space(10)]
        [SerializeField] private GameObject _addFriend;
        [SerializeField] private GameObject _hideForAll;
        [SerializeField] private GameObject _viewProfile;
        [SerializeField] private Events _events;

        private ChatMessage _selectedMessage;

        public bool IsOpen
        {
            get
            {
                return _container.gameObject.activeSelf;
            }
        }

        public override void Push(bool isModal = false)
        {
            base.Push(isModal);
            // Hide-for-all and view-profile buttons are shown only to admins, re-evaluated each
            // time the window is pushed.
            _hideForAll.SetActive(LoginManager.isAdmin);
            _viewProfile.SetActive(LoginManager.isAdmin);
        }

        public override void Pop()
        {
            base.Pop();

            // Pop alone does not clear the selection; Deselect also hides the panel and fires
            // onDeselect.
            if (IsOpen)
            {
                this.Deselect();
            }
        }

        public void UE_DeselectMessage()
        {
            Pop();
        }

        public void UE_CopyMessage()
        {
            _selectedMessage.Copy();
            _events.onCopyMessage.Invoke();
            Pop();
        }

        public void UE_HideMessage()
        {
            // The message is first hidden and marked deleted for the local user, then taken out of
            // its chat, and the mini chat widget is refreshed so it stops showing it.
            _selectedMessage.DeleteLocal();
            _events.onDeleteMessage.Invoke();
            _selectedMessage.parentChat.Remove(_selectedMessage);
            SingleWindow<ChatManager>.instance.contextualChatWidget.Refresh();
            Pop();
        }

        public void UE_ReportPlayer()
        {
            _selectedMessage.Report();
            SingleWindow<ChatManager>.instance.GetGeneralChat().UE_CloseChatWindow();
            _events.onReportMessage.Invoke();
            Pop();
        }

        public void UE_BlockPlayer()
        {
            _selectedMessage.Block();
            _events.onBlockMessageSender.Invoke();
            SingleWindow<PrivacyManager>.instance.Block(_selectedMessage.chatMessageData.senderUGID);
            Pop();
            SingleWindow<ChatManager>.instance.contextualChatWidget.Refresh();
        }

        public void UE_AddFriend()
        {
            ProfileData.Get(_selectedMessage.chatMessageData.senderUGID, delegate (ProfileData profileData)
            {
                // Pop runs inside the callback, so the menu stays open until the profile arrives.
                FriendManager.instance.SendRequest(FriendManagerRequestArgs.Create(profileData));
                Pop();
            });
        }

        public void UE_RemoveMessageForAllUsers()
        {
            SingleWindow<ChatManager>.instance.RecallCommonsMessage(_selectedMessage.chatMessageData.messageId);
            // Deselect hides the panel without popping the window.
            Deselect();
        }

        public void UE_ViewProfile()
        {
            ProfileData.Get(_selectedMessage.chatMessageData.senderUGID, ViewProfile);
            Deselect();
        }

        private void ViewProfile(ProfileData profileData)
        {
            SingleWindow<PeerProfileView>.instance.Show(profileData);
        }

        internal bool Select(ChatMessage chatMessage)
        {
            if (_selectedMessage == chatMessage)
            {
                // Picking the message that is already selected does nothing and returns false.
                return false;
            }

            ProfileData.Get(chatMessage.chatMessageData.senderUGID, delegate (ProfileData profileData)
            {
                _selectedMessage = chatMessage;
                _container.gameObject.SetActive(true);
                Push();
                _events.onSelect.Invoke();
                // Add friend is offered only when the sender is not already a friend.
                _addFriend.SetActive(!profileData.isFriend);
            });

            // True means a selection was requested; the menu itself opens later, when the profile
            // callback runs.
            return true;
        }

        internal void Deselect()
        {
            if (_selectedMessage != null)
            {
                _selectedMessage = null;
                _container.gameObject.SetActive(false);
                _events.onDeselect.Invoke();
            }
        }
    }
}
