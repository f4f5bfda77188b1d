/*
 * Renders one chat message as a single rich-text line for the mini chat, with a colored bold
 * sender name, a colored body and an optional admin badge. SetText fetches the sender's profile
 * asynchronously and FormatText builds the markup in the callback. MessageId records which message
 * the line belongs to, so repeats are skipped and late callbacks for replaced messages are
 * dropped.
 */
using TMPro;
using UI.Systems.Social.Chat.Data;
using UnityEngine;
using UnityEngine.UI;
using ProfileData = UI.Systems.Social.Profile.ProfileData;

namespace UI.Systems.Social.Chat
{
    internal sealed class ChatWidgetMessage : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Image _adminBadge;
        [SerializeField] private string _emojiSizeString;
        [SerializeField] private string _emojiSizeReplacement;

        public string MessageId { get; private set; }

        internal void SetText(ChatMessageData chatMessageData)
        {
            if (chatMessageData == null)
            {
                _text.text = string.Empty;
                _adminBadge?.gameObject.SetActive(false);
                // Resetting the id lets the same message be shown again after a clear.
                MessageId = string.Empty;
                return;
            }
            // The same message is already shown or pending, so another profile fetch is skipped.
            if (this.MessageId == chatMessageData.messageId)
            {
                return;
            }
            // Set before the request so the callback can tell whether a newer SetText replaced
            // this message.
            this.MessageId = chatMessageData.messageId;

            var senderId = chatMessageData.senderUGID;

            ProfileData.Get(senderId, delegate (ProfileData profileData)
            {
                // The text has changed, so dont modify it
                if (MessageId != chatMessageData.messageId)
                {
                    return;
                }

                var text = this.FormatText(chatMessageData, senderId, profileData);
                // Swaps the configured emoji size markup for this widget's replacement.
                text = text.Replace(_emojiSizeString, _emojiSizeReplacement);
                _text.text = text;
                // The badge is shown for admin messages unless the sender's profile is the local
                // user's.
                _adminBadge?.gameObject.SetActive(chatMessageData.isAdminMessage && (profileData == null || profileData.ugid != LoginManager.ugid));
            });
        }

        private string FormatText(ChatMessageData chatMessageData, int ugid, ProfileData profileData)
        {
            var text = chatMessageData.text; 
            string fromString = "";
            ChatColor messageColor = ColorManager.GetChatColor("stranger");

            if (chatMessageData.special)
            {
                // Special text carrying its own color markup is returned in italics, without a
                // sender name or extra color.
                if (chatMessageData.text.Contains("</color>"))
                {
                    return "<i>" + chatMessageData.text + "</i>";
                }
                else
                {
                    messageColor = ColorManager.GetChatColor("notification");
                }
            }
            // Local user
            else if (LoginManager.player.ugid == ugid)
            {
                messageColor = ColorManager.GetChatColor("player");
                fromString = "You";
            }
            else
            {
                if (profileData == null)
                {
                    // Without a profile the sender is shown by id, such as Player 42; admins also
                    // see the id before a known name.
                    fromString = $"Player {ugid}";
                }
                else
                {
                    fromString = profileData.name;
                    if (LoginManager.isAdmin == true)
                    {
                        fromString = $"[{ugid}] {fromString}";
                    }
                }

                // Color priority for other senders: admin, then friend, then party member, else
                // stranger.
                if (chatMessageData.isAdminMessage)
                {
                    messageColor = ColorManager.GetChatColor("admin");
                }
                else if (u.SocialServer.IsFriend(ugid))
                {
                    messageColor = ColorManager.GetChatColor("friend");
                }
                else if (PartyManager.instance.HasActiveMember(ugid))
                {
                    messageColor = ColorManager.GetChatColor("group");
                }
            }

            if (!string.IsNullOrWhiteSpace(fromString))
            {
                // The name becomes a bold colored prefix with a colon, e.g.
                // <color=#RRGGBB><b>You:</b></color> followed by a space; special messages have no
                // name and skip this.
                fromString = $"<color=#{ColorUtility.ToHtmlStringRGB(messageColor.miniChatUsername)}><b>{fromString}:</b></color> ";
            }
            text = $"<color=#{ColorUtility.ToHtmlStringRGB(messageColor.miniChatMessage)}>{text}</color>";

            return fromString + text;
        }
    }
}
