/*
 * Runs one chat window. It turns incoming message data into message rows in a scroll container,
 * and it sends typed text out either to the party or as a chat record handed to its list-item
 * sibling. Populate must run first, because it binds the ChatListItem that chatId and
 * OutboundMessage read through. Generic and special rows are also kept in one list. RefreshTimes
 * sorts that list and reorders the container's children to match, and the id lookup, removal and
 * recent-message queries read the same list. Incoming special messages must pass a time-decayed
 * noise counter and a duplicate check before they are shown. Enabling and disabling the window
 * toggles the chat manager's and camera manager's flags and refreshes the UI manager.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Firebase.Analytics;
using UI.Systems.Social.Chat.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;

namespace UI.Systems.Social.Chat
{
    /// <summary>
    /// Attach promptly to an Empty in the ForegroundUI
    ///	- -
    /// A paginator for chat windows used as a prefab in chat system.
    /// </summary>
    internal sealed class Chat : MonoBehaviour
    {
        #region Structs

        /// <summary>
        /// Scene references set in the inspector. The spacer is moved back to the last child of
        /// messageContainer after each row is added, and Clear skips it when destroying rows.
        /// </summary>
        [Serializable]
        struct Components
        {
            [SerializeField] internal TMP_InputField messageInputField;
            [SerializeField] internal RectTransform messageContainer;
            [SerializeField] internal RectTransform spacer;
            [SerializeField] internal TextMeshProUGUI contextText;
            [SerializeField] internal TextMeshProUGUI instanceText;
            [SerializeField] internal ScrollRect scrollRect;
            [SerializeField] internal GameObject scrollToBottomGameObject;
            [SerializeField] internal GameObject serverMessageGameObject;
            [SerializeField] internal TMP_Text serverMessageText;
            [SerializeField] internal Button sendButton;
            [SerializeField] internal ChatAllPlayersList allPlayersList;
            [SerializeField] internal ChatEmojiToolbar emojiToolbar;
            [SerializeField] internal ChatEmojiWindow emojiWindow;
        }

        [Serializable]
        struct Dynamics
        {
            /// <summary>
            /// Used by UpdateShowScrollToBottom, which shows the button while the container's
            /// anchored y plus this distance is below zero.
            /// </summary>
            [SerializeField] internal float showScrollToBottomDistance;
            [SerializeField] internal float showScrollToBottomMinContainerHeight;
            /// <summary>
            /// Stays null until the first generic or special row is created, so most readers check
            /// for null first.
            /// </summary>
            internal List<ChatMessage> chatMessages;
            /// <summary>
            /// Prepended to the player name resolved in Populate.
            /// </summary>
            [SerializeField] internal string contextPrefix;
            [SerializeField] internal bool contextIsCommons;
            /// <summary>
            /// Captured in Awake from the inspector value, before OnMessageEntry starts raising the
            /// field's limit. It is kept out of serialization.
            /// </summary>
            [NonSerialized] internal int defaultCharacterLimit;
        }

        [Serializable]
        struct Prefabs
        {
            /// <summary>
            /// Used for rows whose sender ugid differs from the local player's.
            /// </summary>
            [SerializeField] internal ChatMessage externalChatMessage;
            /// <summary>
            /// Used for rows sent by the local player.
            /// </summary>
            [SerializeField] internal ChatMessage internalChatMessage;
            /// <summary>
            /// Instantiated by InboundMessageBlocked as a placeholder row.
            /// </summary>
            [SerializeField] internal ChatMessage blockedChatMessage;
            /// <summary>
            /// Used for every message flagged special, whoever sent it.
            /// </summary>
            [SerializeField] internal ChatMessage specialChatMessage;
        }
        #endregion

        [SerializeField] Components _components;
        [SerializeField] Dynamics _dynamics;
        [SerializeField] Prefabs _prefabs;
        
        internal const int chatIdCommons = -1;
        /// <summary>
        /// With the shifts, chatIdNull is -2048 and chatIdParty is -1024.
        /// </summary>
        internal const int chatIdNull    = -1 << 11;
        internal const int chatIdParty   = -1 << 10;
        /// <summary>
        /// True for any negative id, so chatIdNull and chatIdParty also count as commons here.
        /// InboundMessage therefore excludes the party id explicitly.
        /// </summary>
        internal static bool IsChatIdCommons(int chatId) => chatId < 0;
        
        /// <summary>
        /// Set only by Populate. chatId reads through it, so Populate must run before chatId is
        /// used.
        /// </summary>
        internal ChatListItem chatListSibling { get; private set; }
        internal int chatId => chatListSibling.chatId;

        /// <summary>
        /// Wires up the input field's listeners, records its default character limit before
        /// OnMessageEntry changes it, and then deactivates the window so it stays hidden until
        /// something activates it.
        /// </summary>
        private void Awake()
        {
            _components.messageInputField.onSelect.AddListener(OnSelectMessageInput);
            _components.messageInputField.onDeselect.AddListener(OnDeselectMessageInput);
            _components.messageInputField.onValueChanged.AddListener(OnMessageEntry);
            _dynamics.defaultCharacterLimit = _components.messageInputField.characterLimit;
            // The submitted string is ignored, because UE_TrySendMessage reads the field's text
            // itself.
            _components.messageInputField.onSubmit.AddListener((x) => UE_TrySendMessage());
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // Polled every frame so the scroll-to-bottom button follows the scroll position.
            UpdateShowScrollToBottom();
        }

        private void OnEnable()
        {
            // Refreshes the title and instance label for the current match state each time the
            // window is shown.
            SetMatchChatName();
            SingleWindow<ChatManager>.instance.IsActive = true;
            SingleMonoBehaviour<CameraManager>.instance.showingChat = true;
            UIManager.Refresh();
        }

        private void OnDisable()
        {
            SingleWindow<ChatManager>.instance.IsActive = false;
            SingleMonoBehaviour<CameraManager>.instance.showingChat = false;
            UIManager.Refresh();
        }

        /// <summary>
        /// Logs analytics before the empty check, so an empty submit is still counted. It then
        /// routes on the manager's SelectedChat: the party id goes to PartyManager, and anything
        /// else builds a chat record.
        /// </summary>
        public void UE_TrySendMessage()
        {
            if (SingleWindow<ChatManager>.instance.SelectedChat == chatIdParty) UGen.GALogEvent("GroupChatWin_Send");
            else UGen.GALogEvent("ChatWin_Send");
            UGen.GALogEventWithCondition("D0ChatWin_Send", LoginManager.IsD0);
            string messageValue = _components.messageInputField.text;
            if (messageValue == string.Empty) return;
            if (SingleWindow<ChatManager>.instance.SelectedChat == chatIdParty)
                TrySendPartyMessage(messageValue);
            else TrySendMessage(messageValue);
        }

        /// <summary>
        /// After the per-context analytics, it converts emoji to their structural form and strips
        /// rich-text tags. It then builds a record stamped with a fresh id, the team mask and the
        /// current UTC time.
        /// </summary>
        public void TrySendMessage(string text)
        {
            UGen.GALogEventByOutpostType("ToyboxChat", OvermapOutpostType.Toybox);
            UGen.GALogEventByOutpostType("SpeedwayChat", OvermapOutpostType.Movement);
            UGen.GALogEventByOutpostType("FindersChat", OvermapOutpostType.Discovery);
            UGen.GALogEventByOutpostType("CommonsChat", OvermapOutpostType.Commons);
            // The three PVP outpost types all log under one event name.
            UGen.GALogEventByOutpostType("BackyardChat", OvermapOutpostType.PVP_0);
            UGen.GALogEventByOutpostType("BackyardChat", OvermapOutpostType.PVP_1);
            UGen.GALogEventByOutpostType("BackyardChat", OvermapOutpostType.PVP_2);
            UGen.GALogEventWithCondition("MatchChatSent", NetworkManager.isMatch);
            UGen.GALogEventWithCondition("BattleChatSent", NetworkManager.isTimeTrialOrAi);
            UGen.GALogEventWithCondition("RaceChatSent", NetworkManager.isRace);
            
            text = SingleWindow<ChatManager>.instance.EmojiStandardToStructural(text);
            text = TrimRichText(text);

            // A unique id lets InboundMessage match a later record with the same messageId to the
            // existing row and update it, instead of adding a second row.
            string messageIdentifier = LoginManager.UniqueID();

            // Stays 255 in free-for-all or when there is no local player. Otherwise it holds one
            // bit for the player's team; for example, team 2 gives 1 << 2 = 4.
            byte team = byte.MaxValue;
            if(!Team.isFreeForAll)
            {
                PlayerCharacter localPlayer = PlayerCharacter.localInstance;
                if (localPlayer)
                    team = (byte)(1 << localPlayer.team);
            }

            var chatMessageData = new ChatMessageData(chatId, LoginManager.ugid, messageIdentifier, text, new List<ChatMessageData.Reaction>(), new List<int>(), LoginManager.isAdmin, DateTime.UtcNow, false, team);

            OutboundMessage(chatMessageData);
            // The field is cleared only after the record has been handed off.
            _components.messageInputField.text = string.Empty;
        }

        public void TrySendPartyMessage(string text)
        {
            // With no party, it returns before clearing the field, so the typed text stays.
            if (!PartyManager.instance.PartyExists) return;
            text = SingleWindow<ChatManager>.instance.EmojiStandardToStructural(text);
            text = TrimRichText(text);
            PartyManager.instance.SendMessage(text);
            _components.messageInputField.text = string.Empty;
        }

        /// <summary>
        /// Removes every &lt;...&gt; tag except those starting with sprite or /sprite. For example,
        /// "&lt;b&gt;hi&lt;/b&gt; &lt;sprite=3&gt;" becomes "hi &lt;sprite=3&gt;".
        /// </summary>
        private string TrimRichText( string value )
        {
            return Regex.Replace( value, @"(<(?!/?sprite)[^>]*>)", string.Empty );
        }

        /// <summary>
        /// Hides the emoji window and the player list before the manager pops this window.
        /// </summary>
        public void UE_CloseChatWindow()
        {
            HideEmojiWindow();
            _components.allPlayersList.Hide();
            SingleWindow<ChatManager>.instance.Pop();
        }

        /// <summary>
        /// Chooses the action from the emoji window's own active state.
        /// </summary>
        public void ToggleEmojiWindow()
        {
            if (_components.emojiWindow.gameObject.activeSelf)
            {
                HideEmojiWindow();
            }
            else
            {
                ShowEmojiWindow();
            }
        }
        /// <summary>
        /// Each show/hide pair also tells the toolbar, so its open or closed colors follow the
        /// window.
        /// </summary>
        public void HideEmojiWindow()
        {
            _components.emojiWindow.Hide();
            _components.emojiToolbar.OnEmojiWindowHidden();
        }

        public void ShowEmojiWindow()
        {
            _components.emojiWindow.Show();
            _components.emojiToolbar.OnEmojiWindowShown();
        }
        
        public void UE_ShowPlayerListWindow()
        {
            _components.allPlayersList.Show();
        }

        public void UE_ScrollToBottom()
        {
            // In ScrollRect, (0,0) is the bottom of the scroll range, where new rows are appended.
            _components.scrollRect.normalizedPosition = new Vector2(0, 0);
        }

        /// <summary>
        /// Binds the list item, then builds a row for each stored record. For a positive chat id,
        /// it resolves a name through a callback and shows it after contextPrefix; negative ids
        /// keep the title set by SetMatchChatName or InboundMessage.
        /// </summary>
        internal void Populate(ChatListItem chatListItem, List<ChatMessageData> chatRecord)
        {
            chatListSibling = chatListItem;
            PopulateRecord(chatRecord);
            if (chatId > 0)
            {
                u.BellaRenChat.GetNameFromUGID(chatId, (s) =>
                {
                    _components.contextText.text = _dynamics.contextPrefix + s;
                });
            }
        }

        /// <summary>
        /// Joins the new text onto the existing input with exactly one space at the seam. For
        /// example, "hi"+"there", "hi "+"there" and "hi"+" there" all give "hi there".
        /// </summary>
        internal void InsertTextAtEndOfChatInput(string text)
        {
            if (_components.messageInputField.text == string.Empty)
            {
                _components.messageInputField.text = text;
            }
            else
            {
                var existingText = _components.messageInputField.text;
                if (existingText.Substring(existingText.Length - 1, 1) != " ")
                {
                    if (text.Substring(0, 1) == " ")
                    {
                        existingText += text;
                    }
                    else
                    {
                        existingText += " " + text;
                    }
                }
                else
                {
                    existingText += text;
                }
                _components.messageInputField.text = existingText;
            }
        }

        /// <summary>
        /// Each record goes through the same special/generic split that live messages use.
        /// </summary>
        private void PopulateRecord(List<ChatMessageData> chatRecord)
        {
            foreach (var chatMessageData in chatRecord)
            {
                CreateNewMessageObject(chatMessageData);
            }
        }

        /// <summary>
        /// Passes the record to the list item, fires onNewMessage with true (InboundMessage passes
        /// false), and then updates the contextual widget.
        /// </summary>
        internal void OutboundMessage(ChatMessageData chatMessageData)
        {
            chatListSibling.OutboundMessage(chatMessageData);
            onNewMessage(true);
            SingleWindow<ChatManager>.instance.contextualChatWidget.DisplayRecent(this);
        }

        private void SetMatchChatName()
        {
            _components.contextText.text = GetChatName();
            // The instance label is empty during an active match or outside general chat;
            // otherwise it reads "Instance N" with the commons instance number.
            _components.instanceText.text = GameStateManager.isInActiveMatch || !SingleWindow<ChatManager>.instance.generalChat ? string.Empty : string.Format("Instance {0}", NetworkManager.commonsInstance);
        }

        /// <summary>
        /// Each later check overrides the ones before it. For example, in an active team match
        /// while the manager is not on general chat, the result is "GROUP CHAT".
        /// </summary>
        internal static string GetChatName()
        {
            string chatName = GameStateManager.CurrentCommonsName;

            if (GameStateManager.isInActiveMatch)
            {
                if (Team.isFreeForAll)
                    chatName = "MATCH CHAT";
                else
                {
                    int team = PlayerCharacter.localInstance.team;
                    chatName = "TEAM CHAT";
                }
            }

            if (!SingleWindow<ChatManager>.instance.generalChat) chatName = "GROUP CHAT";
            // If the owner lookup returns null, the ?. yields null, and concatenation gives just
            // "'s Home Base".
            if (NetworkManager.isPersonalDaldatec) chatName = PlayerCharacter.GetByUgid(SingleMonoBehaviour<SaveLoadManager>.instance.GetActiveLevelRecord().owner)?.GetName() + "'s Home Base";

            return chatName;
        }

        /// <summary>
        /// Shows the server banner and sets its text; nothing in this class hides it again.
        /// </summary>
        internal void SetServerMessageText(string message)
        {
            _components.serverMessageGameObject.gameObject.SetActive(true);
            _components.serverMessageText.text = message;
        }

        /// <summary>
        /// Special messages are dropped when noise is above 10, or when they repeat the newest
        /// special row's text. Noise resets to 0 once 10 seconds pass after the last non-history
        /// message. For example, eleven live messages two seconds apart raise noise to 11, so a
        /// special message within the next 10 seconds is dropped.
        /// </summary>
        internal void InboundMessage(ChatMessageData chatMessageData)
        {
            if (chatMessageData.special)
            {
                TryClearNoise();
                if (_noiseLevel > 10)
                {
                    return;
                }
                if (CheckDuplicateSpecialMessage(chatMessageData)) return;
            }

            // Every live message raises the noise level, special or not; history replays do not.
            if (!chatMessageData.history)
            {
                IncreaseNoiseLevel();
            }

            // Commons and chatIdNull get the commons or home-base title, and party gets a fixed
            // title. Positive ids instead activate the window, so a direct message makes it
            // visible.
            if (IsChatIdCommons(chatId) && chatId != chatIdParty)
            {
                string chatName = GameStateManager.CurrentCommonsName;
                if (NetworkManager.isPersonalDaldatec) chatName = PlayerCharacter.GetByUgid(SingleMonoBehaviour<SaveLoadManager>.instance.GetActiveLevelRecord().owner)?.GetName() + "'s Home Base";
                _components.contextText.text = chatName;
            }
            else if (chatId == chatIdParty)
            {
                string partyName = "Party";
                _components.contextText.text = partyName;
            }
            else
            {
                gameObject.SetActive(true);
            }

            ChatMessage foundMessage = null;
            // An empty id is never matched, so such a message always gets a new row.
            if (chatMessageData.messageId != "" &&
                _dynamics.chatMessages != null)
            {
                foundMessage = _dynamics.chatMessages.Find(c => c.chatMessageData.messageId == chatMessageData.messageId);
            }

            if (foundMessage != null)
            {
                foundMessage.Populate(this, chatMessageData);
            }
            else
            {
                foundMessage = CreateNewMessageObject(chatMessageData);
            }

            // The list is non-null here, because a row was either found in it or just added to it.
            // RefreshTimes depends on that.
            RefreshTimes();

            // Only live, non-special messages show above the sender's health bar.
            if (!chatMessageData.special && !foundMessage.chatMessageData.history)
            {
                // Any exception from the lookup or the health bar is swallowed, so the callback
                // and widget update below still run.
                try
                {
                    var character = PlayerCharacter.GetByUgid(chatMessageData.senderUGID);
                    if (character != null)
                        character.healthbar.ShowMessage(chatMessageData.text);
                }
                catch { }
            }
            onNewMessage(false);
            SingleWindow<ChatManager>.instance.contextualChatWidget.DisplayRecent(this);
        }

        /// <summary>
        /// The placeholder is not added to chatMessages, so RefreshTimes and lookups ignore it,
        /// though Clear still destroys it as a container child.
        /// </summary>
        internal void InboundMessageBlocked()
        {
            var go = Instantiate(_prefabs.blockedChatMessage.gameObject, _components.messageContainer);
            go.SetActive(true);
            _components.spacer.SetAsLastSibling();
        }

        private ChatMessage CreateNewMessageObject(ChatMessageData chatMessageData)
        {
            if (chatMessageData.special)
                return CreateSpecialMessageObject(chatMessageData);
            return CreateGenericMessage(chatMessageData);
        }

        /// <summary>
        /// Picks the internal or external prefab by comparing the sender to the local ugid. It adds
        /// the row to the list, which is created on first use, and then populates the row.
        /// </summary>
        private ChatMessage CreateGenericMessage(ChatMessageData chatMessageData)
        {
            GameObject go = Instantiate((LoginManager.ugid != chatMessageData.senderUGID ? _prefabs.externalChatMessage : _prefabs.internalChatMessage).gameObject, _components.messageContainer);
            go.SetActive(true);
            ChatMessage existingMessageComponent = go.GetComponent<ChatMessage>();
            ((RectTransform)go.transform).localScale = Vector3.one;
            // Moves the spacer back to the end, so the new row sits above it.
            _components.spacer.SetAsLastSibling();
            if (_dynamics.chatMessages == null)
            {
                _dynamics.chatMessages = new List<ChatMessage>();
            }

            _dynamics.chatMessages.Add(existingMessageComponent);
            existingMessageComponent.Populate(this, chatMessageData);
            return existingMessageComponent;
        }

        /// <summary>
        /// Same steps as CreateGenericMessage, but it always uses the special prefab.
        /// </summary>
        private ChatMessage CreateSpecialMessageObject(ChatMessageData chatMessageData)
        {
            GameObject go = Instantiate(_prefabs.specialChatMessage.gameObject, _components.messageContainer);
            go.SetActive(true);
            ChatMessage existingMessageComponent = go.GetComponent<ChatMessage>();
            ((RectTransform)go.transform).localScale = Vector3.one;
            _components.spacer.SetAsLastSibling();
            if (_dynamics.chatMessages == null)
            {
                _dynamics.chatMessages = new List<ChatMessage>();
            }

            _dynamics.chatMessages.Add(existingMessageComponent);
            existingMessageComponent.Populate(this, chatMessageData);

            return existingMessageComponent;
        }

        /// <summary>
        /// Returns the first row with the id, or null when none matches or no row exists yet.
        /// </summary>
        private ChatMessage GetMessageById(string messageId)
        {
            if (_dynamics.chatMessages == null) return null;
            return _dynamics.chatMessages.Find(c => c.chatMessageData.messageId == messageId);
        }

        /// <summary>
        /// Iterates the list directly, so at least one row must have been created.
        /// </summary>
        internal void RefreshNames()
        {
            foreach (var chatMessage in _dynamics.chatMessages)
            {
                chatMessage.RefreshUsernameAndTime();
            }
        }

        /// <summary>
        /// Sorts ascending by updatedAt and sets each row's sibling index to its list position.
        /// Children not in the list, such as the spacer, end up after the sorted rows in their
        /// previous order. List.Sort is not stable, so rows with equal timestamps may swap.
        /// </summary>
        internal void RefreshTimes()
        {
            _dynamics.chatMessages.Sort((a, b) => a.chatMessageData.updatedAt.CompareTo(b.chatMessageData.updatedAt));
            for (int i = 0; i < _dynamics.chatMessages.Count; i++)
            {
                ChatMessage existingMessage = _dynamics.chatMessages[i];
                existingMessage.RefreshTime();
                existingMessage.transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Lets each row run its own Destroy, then removes this window. Destroy(gameObject)
        /// resolves to Unity's static Object.Destroy.
        /// </summary>
        internal void Destroy()
        {
            if (_dynamics.chatMessages != null)
            {
                foreach (var chatMessage in _dynamics.chatMessages)
                {
                    chatMessage.Destroy();
                }
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Returns early if no row was ever created. Unity defers Destroy to the end of the frame,
        /// so destroying while iterating the container's children is allowed.
        /// </summary>
        internal void Clear()
        {
            if (_dynamics.chatMessages == null) return;
            foreach (Transform chatMessageTransform in _components.messageContainer)
            {
                if (chatMessageTransform.transform != _components.spacer)
                    Destroy(chatMessageTransform.gameObject);
            }
            _dynamics.chatMessages.Clear();
            SingleWindow<ChatManager>.instance.contextualChatWidget.Refresh();
        }

        /// <summary>
        /// Returns the last count rows, oldest first, as a new list; for example, asking for 5 with
        /// 3 rows gives all 3. Returns null before any row exists.
        /// </summary>
        internal List<ChatMessage> GetLatestChatMessages(int count)
        {
            if (_dynamics.chatMessages == null) return null;
            count = Mathf.Min(count, _dynamics.chatMessages.Count);
            return _dynamics.chatMessages.GetRange(_dynamics.chatMessages.Count - count, count);
        }

        internal void RemoveOfUser(int ugid)
        {
            // Iterates a copy, so removing from the list inside the loop is allowed. The row's
            // GameObject is destroyed directly.
            foreach (var chatMessage in _dynamics.chatMessages.ToArray())
            {
                if (chatMessage.chatMessageData.senderUGID == ugid)
                {
                    Destroy(chatMessage.gameObject);
                    _dynamics.chatMessages.Remove(chatMessage);
                }
            }
        }

        /// <summary>
        /// Removes the row from the list only; its GameObject stays.
        /// </summary>
        internal void Remove(ChatMessage chatMessage)
        {
            _dynamics.chatMessages.Remove(chatMessage);
        }

        /// <summary>
        /// Removes the first row with the id and lets that row destroy itself; an unknown id does
        /// nothing.
        /// </summary>
        internal void Remove(string id)
        {
            ChatMessage chatMessage = _dynamics.chatMessages.Find(c => c.chatMessageData.messageId == id);
            if (chatMessage == null) return;
            _dynamics.chatMessages.Remove(chatMessage);
            chatMessage.Destroy();
        }
        
        /// <summary>
        /// While editing, emoji show in standard form; deselecting converts them back to structural
        /// form.
        /// </summary>
        private void OnSelectMessageInput(string text)
        {
            _components.messageInputField.text = SingleWindow<ChatManager>.instance.EmojiStructuralToStandard(text);
        }
        
        private void OnDeselectMessageInput(string text)
        {
            _components.messageInputField.text = SingleWindow<ChatManager>.instance.EmojiStandardToStructural(text);
        }
        
        /// <summary>
        /// Raises the limit by emojiCharacterLength for each sprite tag. For example, a default of
        /// 100, an emojiCharacterLength of 10 and two tags give 120. The send button is enabled by
        /// the length of the incoming text.
        /// </summary>
        private void OnMessageEntry(string text)
        {
            int spriteCHaracters = JankyFindSpriteCount(text) * SingleWindow<ChatManager>.instance.emojiCharacterLength;
            int characterLimit = spriteCHaracters + _dynamics.defaultCharacterLimit;
            _components.messageInputField.characterLimit = characterLimit;

            if (text.Length > characterLimit)
            {
                _components.messageInputField.text = text.Substring(0, characterLimit);
            }
            
            _components.sendButton.interactable = text.Length != 0;
        }

        private void UpdateShowScrollToBottom()
        {
            // For example, a distance of 50 and an anchored y of -80 give -30, so the button
            // shows.
            bool notScrolledEnough =
                _dynamics.showScrollToBottomDistance + _components.messageContainer.anchoredPosition.y < 0;
            _components.scrollToBottomGameObject.SetActive(notScrolledEnough);
        }

        /// <summary>
        /// Counts non-overlapping "&lt;sprite=" occurrences from the length drop. For example,
        /// "a&lt;sprite=1&gt;&lt;sprite=2&gt;" loses 16 characters when both 8-character targets
        /// are removed, and 16 / 8 = 2.
        /// </summary>
        private int JankyFindSpriteCount(string text)
        {
            var target = "<sprite=";
            var count = (text.Length - text.Replace(target, "").Length) / target.Length;
            return count;
        }
        
        /// <summary>
        /// Walks back from the newest row, skipping non-special rows, and inspects only the first
        /// special row found. It returns true only when that row's text equals the new text.
        /// </summary>
        private bool CheckDuplicateSpecialMessage(ChatMessageData chatMessageData)
        {
            if (_dynamics.chatMessages == null) return false;
            int messagesToCheck = 1;

            for (int i = _dynamics.chatMessages.Count - 1; i >= 0; i--)
            {
                if (messagesToCheck == 0)
                {
                    break;
                }

                if (_dynamics.chatMessages[i].chatMessageData.special)
                {
                    if (_dynamics.chatMessages[i].chatMessageData.text == chatMessageData.text)
                    {
                        return true;
                    }
                    messagesToCheck--;
                }
            }

            return false;
        }

        /// <summary>
        /// Each call pushes the reset time to now plus 10 seconds and adds one.
        /// </summary>
        private void IncreaseNoiseLevel()
        {
            _clearNoiseTime = Time.time + 10f;
            _noiseLevel++;
        }

        private void TryClearNoise()
        {
            if (Time.time > _clearNoiseTime)
            {
                _noiseLevel = 0f;
            }
        }
        
        /// <summary>
        /// Starts as a no-op, so it can be invoked without a null check. It receives true from
        /// OutboundMessage and false from InboundMessage.
        /// </summary>
        internal Action<bool> onNewMessage = (a) => { };

        private float _noiseLevel = 0f;
        private float _clearNoiseTime = 0f;
    }
}
