/*
 * A row in the chat list, paired with the chat view it controls and holding a reference back to
 * the owning list. Selection is its only logic: it swaps the row's highlight color and the view's
 * active state. Message, naming and removal calls pass straight to the paired view. Populate must
 * run first, because the other methods dereference the paired view.
 */
using System;
using TMPro;
using UI.Systems.Social.Chat.Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Chat
{
	internal sealed class ChatListItem : MonoBehaviour
	{
		[Serializable]
		private struct Components
		{
			[SerializeField] internal TextMeshProUGUI nameText;
		}

		[Serializable]
		private struct SelectionValues
		{
			[SerializeField] internal Graphic selectionGraphic;
			[SerializeField] internal Color selectedColor;
			[SerializeField] internal Color deselectedColor;
		}

		[SerializeField] private SelectionValues _selectionValues;
		[SerializeField] private Components _components;

		internal int chatId;
		internal Chat siblingChat { get; private set; }
		internal ChatList parentChatList;

		public void UE_Select()
		{
			Select();
		}

		internal void Populate(Chat childChat, ChatList parentChatList, int chatId)
		{
			if (_components.nameText)
			{
				// The label shows the numeric chat id; with no label assigned, it is skipped.
				_components.nameText.text = chatId.ToString();
			}			
			siblingChat = childChat;
			this.parentChatList = parentChatList;
			this.chatId = chatId;
		}

		internal void Select()
		{
			// When its view is hidden, every row in the list is deselected first, this one
			// included, so no other chat stays open. The highlight is set last, so this row ends
			// up marked as selected.
			if (!siblingChat.gameObject.activeSelf)
			{
				parentChatList.DeselectAll();
				siblingChat.gameObject.SetActive(true);
			}
			_selectionValues.selectionGraphic.color = _selectionValues.selectedColor;
		}

		internal void Deselect()
		{
			if (siblingChat.gameObject.activeSelf)
			{
				siblingChat.gameObject.SetActive(false);
			}
			_selectionValues.selectionGraphic.color = _selectionValues.deselectedColor;
		}

		internal void OutboundMessage(ChatMessageData chatMessageData)
		{
			parentChatList.OutboundMessage(chatMessageData);
		}

		internal void InboundMessage(ChatMessageData chatMessageData)
		{
			siblingChat.InboundMessage(chatMessageData);
		}

		internal void InboundMessageBlocked()
		{
			siblingChat.InboundMessageBlocked();
		}

		internal void Destroy()
		{
			// The paired view is destroyed before this row's own game object, so the two halves go
			// away together.
			siblingChat.Destroy();
			Destroy(gameObject);
		}

		internal void RefreshNames()
        {
			siblingChat.RefreshNames();
        }

		internal void RemoveMessage(string id)
        {
			siblingChat.Remove(id);
        }
    }
}
