/*
 * Compact chat panel that mirrors the latest few messages of either the general or the party chat
 * into fixed message slots plus one header slot, and can be expanded or contracted. The social
 * variant styles itself when enabled; the in-game variant instead restyles whenever
 * Team.teamChanged fires, tinting its title bar with the free-for-all or local team color. Stylize
 * picks the chat and calls DisplayRecent, which fills the slots, while TrySetActive separately
 * decides whether the panel is visible at all.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using PrivacyManager = UI.Systems.Social.Privacy.PrivacyManager;

namespace UI.Systems.Social.Chat
{
    internal sealed class ChatWidget : MonoBehaviour
    {
        [System.Serializable]
        private class Data
        {
            [SerializeField] internal bool isSocial;
            [SerializeField] internal Color fFAColor;
            /// <summary>
            /// Id of the chat being shown; null until the first DisplayRecent, which then accepts
            /// any chat.
            /// </summary>
            internal int? chatId = new int?();
            internal bool expanded = true;
        }

        [System.Serializable]
        private class Events
        {
            [SerializeField] internal UnityEvent onContract;
            [SerializeField] internal UnityEvent onExpand;
        }

        [System.Serializable]
        private struct MessageValues
        {
            [SerializeField] internal Color senderColor;
            [SerializeField] internal Color specialMessageColor;
        }

        [System.Serializable]
        private struct Components
        {
            [SerializeField] internal TextMeshProUGUI titleText;
            [SerializeField] internal Graphic titleBackground;
            [SerializeField] internal List<ChatWidgetMessage> chatWidgetMessages;
            [SerializeField] internal ChatWidgetMessage headerChatWidgetMessage;
            [SerializeField] internal RectTransform container;
        }

        [SerializeField] private MessageValues _messageValues;
        [SerializeField] private Components _components;
        [SerializeField] private Events _events;
        [SerializeField] private Data _data = new Data();

        public void UE_OpenSelected()
        {
            SingleWindow<YoungUserProtectionManager>.instance.SafeGuard(() =>
            {
                var chat = SingleWindow<ChatManager>.instance.GetGeneralChat();
                SingleWindow<ChatManager>.instance.ShowChat(chat.chatId);
            });
        }

        public void UE_Toggle()
        {
            _data.expanded = !_data.expanded;

            if (_data.isSocial)
            {
                // In the social variant the single header line stands in for the title while
                // contracted.
                _components.headerChatWidgetMessage.gameObject.SetActive(!_data.expanded);
                _components.titleText.gameObject.SetActive(_data.expanded);
            }

            (_data.expanded ? _events.onExpand : _events.onContract).Invoke();
        }

        void OnEnable()
        {
            if (!_data.isSocial)
            {
                // Removing before adding keeps one subscription however many times the object is
                // re-enabled.
                Team.teamChanged -= Stylize;
                Team.teamChanged += Stylize;

                // Server will auto join team. Id say if at 0 matches player should first be able to explore the ship.
                if (LoginManager.player != null && LoginManager.player.matches == 0)
                {
                    // A player with no matches starts with the panel contracted.
                    this._events.onContract.Invoke();
                    _data.expanded = false;
                    return;
                }
            }
            else
            {
                Stylize();
            }
        }

        void OnDisable()
        {
            Team.teamChanged -= Stylize;
        }

        private void Stylize()
        {
            if (!_data.isSocial)
            {
                if (Team.isFreeForAll)
                {
                    _components.titleBackground.color = _data.fFAColor;
                }
                else if (PlayerCharacter.localInstance != null)
                {
                    var teamColor = Team.GetTeamColor(PlayerCharacter.localInstance.team);
                    _components.titleBackground.color = teamColor.primary;
                }
                else
                {
                    // No local character means no team color, so the title and messages are left
                    // as they are.
                    return;
                }
            }

            _components.titleText.text = Chat.GetChatName();
            DisplayRecent(SingleWindow<ChatManager>.instance.generalChat ? SingleWindow<ChatManager>.instance.GetGeneralChat() : SingleWindow<ChatManager>.instance.GetPartyChat());
        }

        internal void DisplayRecent(Chat chat, bool local = true)
        {
            if (chat == null)
            {
                return;
            }
            // Non-local updates for a chat other than the one shown are ignored: while showing
            // chat 5, a remote update for chat 7 returns here, whereas a local call switches to
            // chat 7.
            if (_data.chatId != null && !local && chat.chatId != _data.chatId)
            {
                return;
            }

            _data.chatId = chat.chatId;
            _components.titleText.text = Chat.GetChatName();

            var messages = chat.GetLatestChatMessages(3);
            if (messages == null)
            {
                return;
            }

            // Slots past the returned message count are cleared, so two messages in three slots
            // leave the third empty.
            for (var i = 0; i < _components.chatWidgetMessages.Count; i++)
            {
                if (i < messages.Count)
                {
                    var message = messages[i];
                    _components.chatWidgetMessages[i].SetText(message.chatMessageData);
                }
                else
                {
                    _components.chatWidgetMessages[i].SetText(null);
                }
            }

            // The header shows the last entry of the returned list, or is cleared when the list is
            // empty.
            _components.headerChatWidgetMessage.SetText(messages.Count > 0 ? messages[messages.Count - 1].chatMessageData : null);
        }

        internal void TrySetActive(bool value)
        {
            // Shown only when value is true, the network is in pre-lobby or isPersonalDaldatec,
            // the privacy setting allows chat, and no window, menu, vending animation, overmap or
            // build palette is open.
            var active = NetworkManager.isPreLobby || NetworkManager.isPersonalDaldatec;
            var show = value && active && SingleWindow<PrivacyManager>.instance.showChat
                && !WindowManager.hasOpenWindow
                && !SingleMonoBehaviour<GameStateManager>.instance.menuOn
                && !PlayerCharacter.isInVendingAnimation
                && !OvermapManager.IsOverMapVisible
                && !SingleMonoBehaviour<BuildPaletteController>.instance.PaletteIsOpen;
            _components.container.gameObject.SetActive(show);
        }

        internal void Refresh()
        {
            Stylize();
        }

        internal void Clear()
        {
            // Empties the regular slots only; the header slot and the remembered chat id are kept.
            for (var i = 0; i < _components.chatWidgetMessages.Count; i++)
            {
                _components.chatWidgetMessages[i].SetText(null);
            }
        }
    }
}
