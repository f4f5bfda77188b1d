using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UI.Systems.Social.Chat.Data;
using System;
using ProfileData = UI.Systems.Social.Profile.ProfileData;

namespace UI.Systems.Social.Chat
{
    internal sealed class ChatMessage : MonoBehaviour
    {
        [System.Serializable]
        private struct Components
        {
            [SerializeField] internal Image iconImage;
            [SerializeField] internal Canvas canvas;
            [SerializeField] internal TextMeshProUGUI textOutput;
            [SerializeField] internal TextMeshProUGUI usernameOutput;
            [SerializeField] internal TextMeshProUGUI timeOutput;
            [SerializeField] internal GameObject reactionInputContainer;
            [SerializeField] internal GameObject reactionList;
            [SerializeField] internal GameObject deleteButton;
            [SerializeField] internal TopTaperedRectangle usernameBackground;
            [SerializeField] internal Image messageBackground;
            [SerializeField] internal Image messageOutline;
            [SerializeField] internal Image arrowImage;
            [SerializeField] internal Image arrowOutlineImage;
            [SerializeField] internal Image adminBadge;
        }

        [SerializeField] private bool _outgoing;
        [SerializeField] private bool _special;
        [SerializeField] private Components _components;

        internal Chat parentChat { get; private set; }
        internal ChatMessageData chatMessageData { get; private set; }

        /// <summary>
        /// This gets around the build warning of unreachable code when just a plain Select() Unity event is used
        /// </summary>
        public void UE_Select()
        {
            Select();
        }

        internal void Populate(Chat chat, ChatMessageData chatMessageData)
        {
            this.parentChat = chat;
            this.chatMessageData = chatMessageData;
            _components.textOutput.text = chatMessageData.text;

            RefreshMessageText();
            RefreshTime();
            if (_components.deleteButton != null)
            {
                _components.deleteButton.SetActive(LoginManager.isAdmin);
            }
        }

        internal void RefreshUsernameAndTime()
        {
            RefreshMessageText();
            RefreshTime();
        }

        private void RefreshMessageText()
        {
            if (_components.usernameOutput != null)
            {
                _components.adminBadge?.gameObject?.SetActive(false);
                var ugid = chatMessageData.senderUGID;
                ProfileData.Get(ugid, (ProfileData pd) =>
                {
                    string name = $"Player {ugid}";
                    ChatColor chatColor = ChatColor.none;
                    if (ugid == LoginManager.ugid)
                    {
                        name = "You";
                        chatColor = ColorManager.GetChatColor("player");
                    }
                    else
                    {
                        if (LoginManager.player.ugid == ugid)
                        {
                            name = LoginManager.player.name;
                        }
                        else if (pd != null)
                        {
                            name = pd.name;
                            if (LoginManager.isAdmin == true && LoginManager.player.ugid != ugid)
                            {
                                name = $"[{pd.ugid}] {name}";
                            }
                        }
                        chatColor = chatColor = ColorManager.GetChatColor("stranger");
                        if (!chatMessageData.special)
                        {
                            if (chatMessageData.isAdminMessage)
                            {
                                chatColor = ColorManager.GetChatColor("admin");
                                _components.adminBadge?.gameObject.SetActive(true);
                            }
                            else if (u.SocialServer.IsFriend(ugid))
                            {
                                chatColor = ColorManager.GetChatColor("friend");
                            }
                            else if (PartyManager.instance.HasActiveMember(ugid))
                            {
                                chatColor = ColorManager.GetChatColor("group");
                            }
                        }
                    }

                    _components.usernameOutput.text = name;
                    _components.textOutput.color = chatColor.text;
                    _components.timeOutput.color = chatColor.timestamp;
                    _components.usernameOutput.color = chatColor.text;
                    if (_components.usernameBackground != null)
                    {
                        _components.usernameBackground.color = chatColor.titlebar;
                    }
                    if (_components.messageBackground != null)
                    {
                        _components.messageBackground.color = chatColor.background;
                    }
                    if (_components.arrowImage != null)
                    {
                        _components.arrowImage.color = chatColor.background;
                    }
                    if (_components.messageOutline != null)
                    {
                        _components.messageOutline.color = chatColor.outline;
                    }
                    if (_components.arrowOutlineImage != null)
                    {
                        _components.arrowOutlineImage.color = chatColor.outline;
                    }
                });
            } 
        }

        internal void RefreshTime()
        {
            if (_components.timeOutput != null)
            {
                string timeString = "";
                TimeSpan timeSinceSending = System.DateTime.UtcNow - chatMessageData.updatedAt;
                int minutesSinceSending = (int)timeSinceSending.TotalMinutes;
                if (minutesSinceSending < 1)
                {
                    timeString = "<1 minute ago";
                }
                else if (minutesSinceSending < 2)
                {
                    timeString = "1 minute ago";
                }
                else if (minutesSinceSending < 6f)
                {
                    timeString = $"{minutesSinceSending} minutes ago";
                }
                else
                {
                    timeString = $"{chatMessageData.updatedAt.ToLocalTime():hh:mm tt}";
                }
                _components.timeOutput.text = timeString;
            }
        }

        internal void Select()
        {
            ProfileData.Get(chatMessageData.senderUGID, delegate (ProfileData profileData)
            {
                SingleWindow<PeerProfileView>.instance.Show(profileData);
            });
        }

        internal void Copy()
        {
            // Implementing copying of text for Android
#if UNITY_ANDROID && !UNITY_EDITOR
            new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard").CallStatic("setText", new object[] { chatMessageData.text });
#endif

            // Implementing copying of text for other platforms
            GUIUtility.systemCopyBuffer = chatMessageData.text;
        }

        internal void DeleteLocal()
        {
            gameObject.SetActive(false);
            chatMessageData.DeleteForUser(LoginManager.ugid);
        }

        internal void DeleteForEveryone()
        {
            SingleWindow<ChatManager>.instance.RecallCommonsMessage(chatMessageData.messageId);
        }

        internal void Report()
        {
            SingleWindow<SocialManager>.instance.UE_Hide();

            ProfileData.Get(chatMessageData.senderUGID, delegate (ProfileData profileData)
            {
                SingleWindow<ReportManager>.instance.ReportPlayer(profileData.ugid, profileData.name);
                this.DeleteLocal();
            });
        }

        internal void Block()
        {
            SingleWindow<Privacy.PrivacyManager>.instance.Block(chatMessageData.senderUGID);
            DeleteLocal();
        }

        internal void AddReaction(ChatMessageEmoji chatMessageReaction)
        {

        }

        internal void Destroy()
        {
            Destroy(this.gameObject);
        }

        /// <summary>
        /// This gets around the build warning of unreachable code when just a plain DeleteForEveryone() Unity event is used
        /// </summary>
        public void UE_AdminDelete()
        {
            DeleteForEveryone();
        }

        public override string ToString()
        {
            return $"[{chatMessageData.updatedAt.ToString()}] {chatMessageData.senderUGID}: {chatMessageData.text}";
        }
    }
}
