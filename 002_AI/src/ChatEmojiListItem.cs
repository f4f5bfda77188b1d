/*
 * A clickable chat shortcut that shows one string and, when clicked, sends a separate stored
 * string to the general chat and closes the emoji window.
 */
using TMPro;
using UI.Systems.Social.Chat;
using UnityEngine;
using UnityEngine.UI;

internal class ChatEmojiListItem : MonoBehaviour
{
	[SerializeField]
	private Components _components = null;

	private string _chatText;

	public void Populate(string displayText, string chatText, bool isLeft)
	{
		_chatText = chatText;
		_components.text.text = displayText;
		// Right-hand items are mirrored horizontally by setting the background's x scale to -1.
		if (!isLeft) {
			((Graphic)_components.background).rectTransform.localScale = new Vector3(-1f, 1f, 1f);
		}
	}

	public void UE_OnClick()
	{
		Chat generalChat = SingleWindow<ChatManager>.instance.GetGeneralChat();
		generalChat.TrySendMessage(_chatText);
		generalChat.HideEmojiWindow();
	}

	[System.Serializable]
	private class Components
	{
		public Image background;

		public TMP_Text text;
	}
}
