/*
 * Central chat window: it connects the social server's message events to the chat list, filters
 * and sends outgoing messages, converts emoji between two string forms and tracks which tab is
 * active. Awake builds one emoji button per definition, and Init subscribes to the server's
 * inbound and blocked events. Inbound traffic flows from the server into InboundMessage, then to
 * ChatList and on to the matching row and view. Markers inside message text carry meaning: one
 * flags a system message as special, and another turns a message into a removal command. The
 * generalChat flag remembers the active tab and steers the tab colors and the analytics sent on
 * entering or leaving chats.
 */
using System.Collections;
using System.Collections.Generic;
using EvviNex;
using UI.Systems.Social.Chat.Data;
using UI.Systems.Social.Privacy;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace UI.Systems.Social.Chat
{
	internal sealed class ChatManager : SingleWindow<ChatManager>
	{
		/// <summary>
		/// Prefix that marks a message as system-generated; on receipt the special flag is set and
		/// the marker is stripped before display.
		/// </summary>
		public const string SPECIAL_MESSAGE_STRING = "*SPECIALMESSAGE*";
		/// <summary>
		/// Marks a removal command whose text has the form marker,chatId,messageId; such messages
		/// are never displayed.
		/// </summary>
		public const string RECALL_MESSAGE_STRING = "*RECALLMESSAGE*";

		[System.Serializable]
		public class EmojiDefinition
		{
			[SerializeField] internal ChatMessageEmoji type;
			[SerializeField] internal Sprite sprite;
			[SerializeField] internal string standardString;
			[SerializeField] internal string structuralString;
		}

		[System.Serializable]
		private struct Components
		{
			[SerializeField] internal ChatList chatList;
			[SerializeField] internal RectTransform chatContainerRectTransform;
			[SerializeField] internal RectTransform chatTabRectTransform;
			[SerializeField] internal ChatWidget socialChatWidget;
			[SerializeField] internal ChatWidget backyardBrawlChatWidget;
			[SerializeField] internal ChatWidget gameChatWidget;
			[SerializeField] internal Graphic generalTabBackgroundGraphic;
			[SerializeField] internal Graphic groupTabBackgroundGraphic;
		}

		[System.Serializable]
		private class Data
		{
			[SerializeField] internal Color selectedTabColor;
			[SerializeField] internal Color unselectedTabColor;
		}

		[System.Serializable]
		private struct EmojiValues
        {
			[SerializeField] internal GameObject emojiMenuContainer;
			[SerializeField] internal RectTransform buttonContainer;
			[SerializeField] internal ChatEmojiButton buttonPrefab;
		}
				
		public bool IsActive;

		internal ChatWidget contextualChatWidget
		{
			get
			{
				// The else belongs to the inner if. Outside an active match, the social widget is
				// used unless this is a PvP outpost with an active brawl session, which gets the
				// brawl widget; during a match, the game widget is used.
				if (!GameStateManager.isInActiveMatch)
					if (!GameStateManager.IsPvPOutpost || !BackyardBrawlMiniGame.SessionIsActive)
						return _components.socialChatWidget;
					else
						return _components.backyardBrawlChatWidget;
				return _components.gameChatWidget;
			}
		}

		[InfoBox("NOTE: The XML entry for EMOJI's is to persist in the format of DDD ex: (001, 002) to maintain a consistant length for dynamic character limit in chat. <3", InfoMessageType.Info)]
		[SerializeField] internal int emojiCharacterLength;

		[SerializeField] EmojiValues _emojiValues;
		[SerializeField] public EmojiDefinition[] _emojiDefinitions;
		[SerializeField] public string[] _textDefinitions;
		[SerializeField] Components _components;
		[SerializeField] Data _data;

		/// <summary>
		/// True while the commons tab is active and false for the group tab. SelectChat keeps it in
		/// step with the tab colors, and ShowChat reads it to decide whether to reopen the group
		/// tab.
		/// </summary>
		internal bool generalChat = true;

		protected override void Awake()
		{
			base.Awake();
			CreateEmojiButtons();
		}

		public override void Init()
		{
			base.Init();
			u.SocialServer.onChatMessage += InboundMessage;
			u.SocialServer.onChatMessageBlocked += InboundMessageBlocked;
		}

		public override void Push(bool isModal = false)
		{
			base.Push(isModal);
			BellaRenAnalytics.SendCohortEvent("EntryInChat", true);
			if (GameStateManager.IsCommonsOutpost)
			{
				UGen.GALogEvent("SocialEnterCommons");
			}
			// The tab strip is shown only while a party exists.
			SwitchView(PartyManager.instance.PartyExists);
		}

		public override void Pop()
		{
			base.Pop();
			UGen.GALogTimedEvent("ChatExit", "EntryInChat");
			if (GameStateManager.IsCommonsOutpost)
			{
				UGen.GALogTimedEvent("SocialExitCommons", "SocialEnterCommons");
			}
			// Chats are hidden before the analytics checks below. DeselectAll keeps the stored
			// selection, so SelectedChat still reports the chat that was open.
			_components.chatList.DeselectAll();
			if (instance.SelectedChat == Chat.chatIdParty)
			{
				GroupChatExitAnalytics();
			}
			else if (instance.SelectedChat == Chat.chatIdCommons)
			{
				UGen.GALogTimedEventByOutpostType("ChatExitCommons", "ChatEnterCommons", OvermapOutpostType.Commons);
			}
		}

		public override void OnEscapeBack()
		{
			Pop();
		}

		public override void OnNetworkError()
		{
			Pop();
		}

		public void UE_ShowEmojiMenu()
		{
			ShowEmojiMenu();
		}

		public void UE_HideEmojiMenu()
		{
			HideEmojiMenu();
		}

		internal void ClearWidgets()
		{
			_components.gameChatWidget.Clear();
			_components.socialChatWidget.Clear();
		}

		private void CreateEmojiButtons()
        {
			foreach (var emojiDefinition in _emojiDefinitions)
            {
				var emojiGameObject = Instantiate(_emojiValues.buttonPrefab.gameObject, _emojiValues.buttonContainer);
				emojiGameObject.SetActive(true);
				emojiGameObject.transform.localScale = Vector3.one;
				var chatEmojiButton = emojiGameObject.GetComponent<ChatEmojiButton>();
				// The foreach variable is a fresh binding on each iteration, so each button's
				// callback keeps its own definition.
				chatEmojiButton.Populate(() => EmojiCallback(emojiDefinition), emojiDefinition.sprite);
			}
		}

		private void EmojiCallback(EmojiDefinition emojiDefinition)
		{
			UGen.GALogEvent("ChatWin_Emo_" + emojiDefinition.type);
			// The structural string is appended to the selected chat's input. With no selection
			// nothing is inserted, yet the event is still logged and the menu still closes.
			_components.chatList.InsertTextAtEndOfChatInput(emojiDefinition.structuralString);
			_emojiValues.emojiMenuContainer.SetActive(false);
		}
		internal void ShowEmojiMenu()
        {
			_emojiValues.emojiMenuContainer.SetActive(true);
		}
		internal void HideEmojiMenu()
		{
			_emojiValues.emojiMenuContainer.SetActive(false);
		}
		internal void RemoveChat(ProfileData profileData)
		{
			_components.chatList.Remove(profileData.chatId);
		}

		internal void SelectChat(int chatId)
		{
			// Only the commons and party ids change tabs; any other id goes straight to the chat
			// list. Leaving the group tab closes the group timed events. Leaving the commons tab
			// closes its timed event only when its timer reads above zero.
			switch (chatId)
			{
				case Chat.chatIdCommons:
					if (!generalChat)
					{
						GroupChatExitAnalytics();
					}
					_components.generalTabBackgroundGraphic.color = _data.selectedTabColor;
					_components.groupTabBackgroundGraphic.color = _data.unselectedTabColor;
					generalChat = true;
					break;
				case Chat.chatIdParty:
					if (generalChat)
					{
						if (UGen.GetEventTime("ChatEnterCommons", true) > 0)
						{
							UGen.GALogTimedEventByOutpostType("ChatExitCommons", "ChatEnterCommons", OvermapOutpostType.Commons);
						}
					}
					_components.generalTabBackgroundGraphic.color = _data.unselectedTabColor;
					_components.groupTabBackgroundGraphic.color = _data.selectedTabColor;
					generalChat = false;
					break;
			}

			_components.chatList.SelectChat(chatId);
		}

		internal int SelectedChat => _components.chatList.SelectedChat;

		internal void ShowChat(int chatId)
		{
			// Push runs first so the window and the tab strip are set up. If a party exists and
			// the group tab was last active, the requested id is ignored and the group chat is
			// reopened.
			Push();
			if (PartyManager.instance.PartyExists && !generalChat)
			{
				GroupChatAnalytics();
				GroupChat();
			}
			else
			{
				if (chatId == Chat.chatIdCommons)
                {
					UGen.GALogEventByOutpostType("ChatEnterCommons", OvermapOutpostType.Commons);
				}
				SelectChat(chatId);
			}
		}

		internal void PushTextToCurrentChat(string text)
		{
			_components.chatList.InsertTextAtEndOfChatInput(text);
		}

		internal string EmojiStandardToStructural(string text)
        {
			// Replacements run in array order over the running result, so a later definition can
			// also match text produced by an earlier one. Empty input is returned unchanged.
			if (text == string.Empty) return text;
			var newText = text;
			foreach (var emojiDefinition in _emojiDefinitions)
            {
				newText = newText.Replace(emojiDefinition.standardString, emojiDefinition.structuralString);
			}
			return newText;
		}
		internal string EmojiStructuralToStandard(string text)
		{
			// Reverse mapping of EmojiStandardToStructural, with the same array-order behavior.
			if (text == string.Empty) return text;
			var newText = text;
			foreach (var emojiDefinition in _emojiDefinitions)
			{
				newText = newText.Replace(emojiDefinition.structuralString, emojiDefinition.standardString);
			}
			return newText;
		}

		[Button]
		private void SwitchView(bool tabbed)
        {
			// When tabbed, the chat area's left edge is set to the tab strip's sizeDelta.x so the
			// two sit side by side. Otherwise it is set to zero and the strip is hidden.
			_components.chatContainerRectTransform.SetLeft(tabbed ? _components.chatTabRectTransform.sizeDelta.x : 0f);
			_components.chatTabRectTransform.gameObject.SetActive(tabbed);
        }

		internal void OutboundMessage(ChatMessageData chatMessageData)
		{
			// The local check runs only when the config value is positive and the user is not an
			// admin. A profane message is never sent; the chat's blocked handler runs instead.
			if (Config.useLocalProfanityFilter > 0 && !LoginManager.isAdmin && SimpleProfanityFilter.IsProfane(chatMessageData.text))
			{
				_components.chatList.InboundMessageBlocked(chatMessageData.chatId);
				return;
			}
			u.SocialServer.Send(chatMessageData);
		}

		internal void InboundMessage(ChatMessageData chatMessageData)
		{
			// The special flag is set before the recall check, but a recall message returns early
			// either way.
			if (chatMessageData.text.Contains(SPECIAL_MESSAGE_STRING))
			{
				chatMessageData.special = true;
			}
			if (chatMessageData.text.Contains(RECALL_MESSAGE_STRING))
            {
				// Example: "*RECALLMESSAGE*,-1,abc" splits into three parts, so RemoveMessage(-1,
				// "abc") is called. With two or fewer parts the message is simply dropped.
				var splitCommaString = chatMessageData.text.Split(',');
				if (splitCommaString.Length > 2)
                {
					RemoveMessage(int.Parse(splitCommaString[1]), splitCommaString[2]);
				}
				return;
				
			}
			// The marker is stripped after flagging so it never appears in the chat. Messages from
			// senders on the block list are dropped here and never reach the list.
			chatMessageData.text = chatMessageData.text.Replace(SPECIAL_MESSAGE_STRING, "");
			if (!PrivacyManager.instance.BlockListContains(chatMessageData.senderUGID)) 
				_components.chatList.InboundMessage(chatMessageData);
		}

		internal void InboundMessageBlocked(ChatMessageData chatMessageData)
		{
			_components.chatList.InboundMessageBlocked(chatMessageData.chatId);
		}

		internal void LogEventMessage(string text, bool local = false, string color = null)
		{
            if (color != null) {
				// Only an opening rich-text color tag is prepended; for example, color "red" gives
				// "<color=red>" followed by the text.
				text = "<color=" + color + ">" + text;
			}

			ChatMessageData chatMessageData;
			// Local messages skip the server and go straight into the inbound path, already
			// flagged special. Otherwise the marker is prepended and the message goes through the
			// normal outbound filter and send, so it is flagged special when received.
			if (local)
			{
				chatMessageData = new ChatMessageData(Chat.chatIdCommons, 0, "", text, new List<ChatMessageData.Reaction>(),
					new List<int>(), false, System.DateTime.UtcNow, false);
				chatMessageData.special = true;
				InboundMessage(chatMessageData);
			}
			else
			{
				text = SPECIAL_MESSAGE_STRING + text;
				chatMessageData = new ChatMessageData(Chat.chatIdCommons, 0, "", text, new List<ChatMessageData.Reaction>(),
					new List<int>(), false, System.DateTime.UtcNow, false);
				OutboundMessage(chatMessageData);
			}
		}

		internal void LogEventMessage(EventMessageType eventType, bool local = false)
        {
			var message = GetEventMessage(eventType);
			LogEventMessage(message, local);
        }

		internal void LogEventMessageDelayed(EventMessageType eventType, int seconds, bool local = false)
        {
			// Runs as a coroutine on this component, so the message is logged only if the
			// component stays active through the delay.
			this.StartCoroutine(DelayLogEventMessage(eventType, seconds, local));
        }

		private IEnumerator DelayLogEventMessage(EventMessageType eventType, int seconds, bool local)
        {
			yield return new WaitForSeconds(seconds);
			// The text is built after the wait, so the player and commons names reflect their
			// values at send time.
			this.LogEventMessage(eventType, local);
        }

		internal string GetEventMessage(EventMessageType eventMessageType)
        {
			switch (eventMessageType)
            {
				case EventMessageType.Welcome: return LoginManager.player.name + " has entered " + GameStateManager.CurrentCommonsName + "!";
				case EventMessageType.NewLook: return LoginManager.player.name + " has a new look!";
				case EventMessageType.CapsuleFlowersBloomed: return "Capsule Flowers Have Bloomed!";
				case EventMessageType.CapsuleFlowersWilted: return "Capsule Flowers have wilted.";
				case EventMessageType.CapsuleFlowersBloomWarning: return "Capsule Flowers will bloom in 5 minutes.";
				// Unknown types give an empty string, which is still logged as a message.
				default: return string.Empty;
			}
		}

		internal void LogPartyMessage(string text)
		{
			var chatMessageData = new ChatMessageData(Chat.chatIdParty, 0, "", text, new List<ChatMessageData.Reaction>(),
				new List<int>(), false, System.DateTime.UtcNow, false);
			chatMessageData.special = true;
			InboundMessage(chatMessageData);
		}

		internal Chat GetGeneralChat()
		{
			return _components.chatList.Find(Chat.chatIdCommons)?.siblingChat;
		}

		internal Chat GetPartyChat()
		{
			return _components.chatList.Find(Chat.chatIdParty)?.siblingChat;
		}

		internal string GetChatLog(int chatId, bool formatHTML)
		{
			var chatMessages = string.Empty;
			var chatListItem = _components.chatList.Find(chatId);
			if (chatListItem != null)
			{
				foreach(var chatMessage in chatListItem.siblingChat.GetLatestChatMessages(int.MaxValue))
				{
					// System messages are skipped. Each remaining entry has the form sender : text
					// followed by <br>, and a missing chat gives an empty string.
					if (chatMessage.chatMessageData.special) continue;
					chatMessages += string.Format("{0} : {1} <br>",
						chatMessage.chatMessageData.senderUGID, chatMessage.chatMessageData.text);
				}
			}
			return chatMessages;
		}

		internal void RefreshNames()
        {
			_components.chatList.RefreshNames();
			this.contextualChatWidget.Refresh();
        }

		internal void RemoveMessage(int chatId, string messageId)
        {
			_components.chatList.RemoveMessage(chatId, messageId);
			// The contextual widget is refreshed after the list changes so it reflects the
			// removal.
			this.contextualChatWidget.Refresh();
		}

		internal void RecallCommonsMessage(string messageId)
        {
			// The payload carries -1 as its chat id, so receivers call RemoveMessage with -1 and
			// this message id.
			var chatMessageData = new ChatMessageData(Chat.chatIdCommons, 0, "", 
				string.Format("{0},{1},{2}", RECALL_MESSAGE_STRING, -1, messageId), new List<ChatMessageData.Reaction>(),
				new List<int>(), LoginManager.isAdmin, System.DateTime.UtcNow, false);
			OutboundMessage(chatMessageData);
		}

		public void UE_GeneralChat()
		{
			// Entry analytics fire only when switching from another chat, not when the commons tab
			// is chosen again.
			if (SingleWindow<ChatManager>.instance.SelectedChat != Chat.chatIdCommons)
			{
				UGen.GALogEventByOutpostType("ChatEnterCommons", OvermapOutpostType.Commons);
			}
			SelectChat(Chat.chatIdCommons);
		}

		public void UE_GroupChat()
		{
			if (SingleWindow<ChatManager>.instance.SelectedChat != Chat.chatIdParty)
			{
				GroupChatAnalytics();
			}
			GroupChat();
		}
		private void GroupChat()
		{
			SelectChat(Chat.chatIdParty);
		}
		private void GroupChatAnalytics()
		{
			UGen.GALogEvent("EntryInGroupChat");
			UGen.GALogEventByOutpostType("EntryInGroupChatToybox", OvermapOutpostType.Toybox);
			UGen.GALogEventByOutpostType("EntryInGroupChatCommons", OvermapOutpostType.Commons);
			UGen.GALogEventByOutpostType("EntryInGroupChatFinders", OvermapOutpostType.Discovery);
			UGen.GALogEventByOutpostType("EntryInGroupChatSpeedway", OvermapOutpostType.Movement);
			UGen.GALogEventByOutpostType("EntryInGroupChatBackyard", OvermapOutpostType.PVP_0);
			UGen.GALogEventByOutpostType("EntryInGroupChatBackyard", OvermapOutpostType.PVP_1);
			UGen.GALogEventByOutpostType("EntryInGroupChatBackyard", OvermapOutpostType.PVP_2);
			UGen.GALogEventWithCondition("EntryInGroupChatBattle", GameStateManager.isInActiveMatch);
		}
		private void GroupChatExitAnalytics()
        {
			// Returns early when the group entry timer reads below zero. The three PvP outpost
			// types share the Backyard event names.
			if (UGen.GetEventTime("EntryInGroupChat", true) < 0) return;
			UGen.GALogTimedEvent("GroupChatExit", "EntryInGroupChat");
			UGen.GALogTimedEventByOutpostType("GroupChatExitToybox", "EntryInGroupChatToybox", OvermapOutpostType.Toybox);
			UGen.GALogTimedEventByOutpostType("GroupChatExitCommons", "EntryInGroupChatCommons", OvermapOutpostType.Commons);
			UGen.GALogTimedEventByOutpostType("GroupChatExitFinders", "EntryInGroupChatFinders", OvermapOutpostType.Discovery);
			UGen.GALogTimedEventByOutpostType("GroupChatExitSpeedway", "EntryInGroupChatSpeedway", OvermapOutpostType.Movement);
			UGen.GALogTimedEventByOutpostType("GroupChatExitBackyard", "EntryInGroupChatBackyard", OvermapOutpostType.PVP_0);
			UGen.GALogTimedEventByOutpostType("GroupChatExitBackyard", "EntryInGroupChatBackyard", OvermapOutpostType.PVP_1);
			UGen.GALogTimedEventByOutpostType("GroupChatExitBackyard", "EntryInGroupChatBackyard", OvermapOutpostType.PVP_2);
			if (GameStateManager.isInActiveMatch)
			{
				UGen.GALogTimedEvent("GroupChatExitBattle", "EntryInGroupChatBattle");
			}
		}
	}
}
