/*
 * Keeps the list of open chats, each one a pair made of a list row and a chat view, both spawned
 * from prefabs into two containers. Add creates both halves, links them to each other and links
 * the row back to this list. Find is a linear scan by chat id, and it routes every per-chat
 * operation to the right pair. The selected row is stored apart from the list and backs
 * SelectedChat, and only the selected chat's view is kept active. Outbound messages go straight up
 * to the manager singleton.
 */
using System.Collections.Generic;
using TMPro;
using UI.Systems.Social.Chat.Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Chat
{
	internal sealed class ChatList : MonoBehaviour
	{
		[System.Serializable]
		private struct Components
		{
			[SerializeField] internal RectTransform chatListContainer;
			[SerializeField] internal RectTransform chatContainer;
		}

		[System.Serializable]
		private struct Prefabs
		{
			[System.Serializable]
			internal struct ChatById
			{
				[SerializeField] internal string id;
				[SerializeField] internal Chat chat;
			}

			[SerializeField] internal ChatListItem chatListItem;
			[SerializeField] internal List<ChatById> chatById;
			[SerializeField] internal Chat peerToPeerChat;
		}

		[SerializeField] Prefabs _prefabs;
		[SerializeField] Components _components;
		private List<ChatListItem> _chatListItems = new List<ChatListItem>();
		private ChatListItem _selectedChatListItem;

		/// <summary>
		/// Reports Chat.chatIdNull only while nothing has been selected. DeselectAll does not clear
		/// the stored row, so after a deselect this still returns the last selected id.
		/// </summary>
		internal int SelectedChat => _selectedChatListItem == null ? Chat.chatIdNull : _selectedChatListItem.chatId;

		internal void OutboundMessage(ChatMessageData chatMessageData)
		{
			ChatManager.instance.OutboundMessage(chatMessageData);
		}

		internal void InboundMessage(ChatMessageData chatMessageData)
		{
			ChatListItem chatListItem = Find(chatMessageData.chatId);
			if (chatListItem == null)
			{
				// An unknown chat id creates its row on the fly with an empty history. Add
				// activates the new view, so when another chat is already selected the new one is
				// hidden again and the selected chat stays the only one shown.
				chatListItem = Add(chatMessageData.chatId, new List<ChatMessageData>());
				if (_selectedChatListItem != null && _selectedChatListItem != chatListItem)
					chatListItem.siblingChat.gameObject.SetActive(false);
				chatListItem.InboundMessage(chatMessageData);
			}
			else
			{
				chatListItem.InboundMessage(chatMessageData);
			}
		}

		internal void InboundMessageBlocked(int chatId)
		{
			ChatListItem chatListItem = Find(chatId);
			if (chatListItem == null) return;
			chatListItem.InboundMessageBlocked();
		}

		internal void SelectFirstChat()
		{
			// With no rows nothing happens; otherwise the oldest remaining row is chosen, since
			// Add appends.
			if (_chatListItems.Count == 0) return;
			_chatListItems[0].Select();
			_selectedChatListItem = _chatListItems[0];
		}

		internal void SelectChat(int chatId)
		{
			ChatListItem chatListItem = Find(chatId);
			if (chatListItem != null)
			{
				_selectedChatListItem = chatListItem;
			}
			else
			{
				// Selecting an id that has no row creates one, so this also opens new chats.
				_selectedChatListItem = Add(chatId, new List<ChatMessageData>());
			}

			// Order matters here: every row is hidden and recolored first, then only the chosen
			// one is shown and marked.
			DeselectAll();
			_selectedChatListItem.Select();
		}

		internal void DeselectAll()
		{
			foreach (ChatListItem chatListItem in _chatListItems)
			{
				chatListItem.Deselect();
			}
		}

		/// <summary>
		/// Commons ids and the party id map to the "commons" entry, and any other id looks up an
		/// entry whose id is null. When nothing matches, List.Find returns a default ChatById whose
		/// chat is null, and Add then falls back to the peer-to-peer prefab.
		/// </summary>
		private Chat GetChatPrefabById(int _id)
		{
			var id = Chat.IsChatIdCommons(_id) || _id == Chat.chatIdParty
				? "commons"
				: null;
			return _prefabs.chatById.Find(i => i.id == id).chat;
		}

		internal ChatListItem Add(int chatId, List<ChatMessageData> record)
		{
			// The row is created and registered before the chat prefab is resolved. If no prefab
			// is found at all, the row is unregistered and destroyed and null is returned.
			var chatListItemGameObject = Instantiate(_prefabs.chatListItem.gameObject, _components.chatListContainer);
			chatListItemGameObject.SetActive(true);
			var chatListItem = chatListItemGameObject.GetComponent<ChatListItem>();

			_chatListItems.Add(chatListItem);
			chatListItemGameObject.transform.localScale = Vector3.one;

			Chat prefab = GetChatPrefabById(chatId);
			if (prefab == null)
				prefab = _prefabs.peerToPeerChat;

			if (prefab == null)
			{
				if (_chatListItems.Contains(chatListItem))
				{
					_chatListItems.Remove(chatListItem);
				}

				Destroy(chatListItemGameObject);
				return null;
			}

			GameObject chatGameObject = Instantiate(prefab.gameObject, _components.chatContainer);
			// The view is named after the prefab plus the id; for example, a prefab named PeerChat
			// with id 5 gives PeerChat-5.
			chatGameObject.name = prefab.name + "-" + chatId;
			chatGameObject.SetActive(true);
			var chat = chatGameObject.GetComponent<Chat>();

			// The chat id is stored on the row here, and Find can match the row only after this
			// call.
			chatListItem.Populate(chat, this, chatId);
			chat.Populate(chatListItem, record);
			return chatListItem;
		}

		internal void Remove(int chatId)
		{
			ChatListItem chatListItem = Find(chatId);
			if (chatListItem == null) return;

			// After removal the first remaining row is selected; with none left, SelectFirstChat
			// does nothing.
			_chatListItems.Remove(chatListItem);
			chatListItem.Destroy();

			SelectFirstChat();
		}

		internal void RemoveAll()
		{
			for (var i = 0; i < _chatListItems.Count; i++)
			{
				// Each row destroys its own chat view and game object before the list is emptied.
				_chatListItems[i].Destroy();
			}
			_chatListItems.Clear();
		}

		internal bool Contains(int chatId)
		{
			return Find(chatId) != null;
		}

		internal void Clear(int chatId)
		{
			// A missing row or view makes this a no-op.
			Find(chatId)?.siblingChat?.Clear();
		}

		internal void InsertTextAtEndOfChatInput(string text)
		{
            if (_selectedChatListItem == null) return;
			_selectedChatListItem.siblingChat.InsertTextAtEndOfChatInput(text);
		}

		internal void RefreshNames()
		{
			foreach (var chatListItem in _chatListItems)
			{
				chatListItem.RefreshNames();
			}
		}

		internal ChatListItem Find(int chatId)
		{
			// With duplicate ids, the row that was added first wins.
			foreach (ChatListItem chatListItem in _chatListItems)
			{
				if (chatId == chatListItem.chatId) return chatListItem;
			}

			return null;
		}

		internal void Show(int chatId)
		{
			// Only toggles chat views by comparing each view's own chatId; row colors and the
			// stored selection stay as they were.
			foreach (ChatListItem chatListItem in _chatListItems)
			{
				Chat chat = chatListItem.siblingChat;
				chat.gameObject.SetActive(chatId == chat.chatId);
			}
		}

		internal void RemoveMessage(int chatId, string messageId)
        {
			var chatListItem = Find(chatId);
			if (chatListItem != null)
			{
				chatListItem.RemoveMessage(messageId);
			}
		}
	}
}
