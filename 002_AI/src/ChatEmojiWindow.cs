/*
 * Builds the emoji picker once in Awake, cloning one list item for each plain text definition and
 * each emoji definition held by the ChatManager window.
 */
using UI.Systems.Social.Chat;
using UnityEngine;
using UnityEngine.UI;

internal class ChatEmojiWindow : MonoBehaviour
{
	[SerializeField]
	private Components _components = null;

	private void Awake()
	{
		string[] textDefinitions = SingleWindow<ChatManager>.instance._textDefinitions;
		ChatManager.EmojiDefinition[] emojiDefinitions;
		for (int i = 0; i < textDefinitions.Length; i++) {
			// Plain text entries display and send the same string. Side alternates by index
			// parity, so indices 0, 2 and 4 are left and 1 and 3 are right, and the count restarts
			// at 0 for the emoji list.
			AddListItem(textDefinitions[i], textDefinitions[i], (i & 1) == 0);
		}
		emojiDefinitions = SingleWindow<ChatManager>.instance._emojiDefinitions;
		for (int i = 0; i < emojiDefinitions.Length; i++) {
			AddListItem(emojiDefinitions[i], (i & 1) == 0);
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private void AddListItem(ChatManager.EmojiDefinition emoji, bool isLeft)
	{
		// Emoji items display structuralString but send standardString.
		AddListItem(emoji.structuralString, emoji.standardString, isLeft);
	}

	private void AddListItem(string displayText, string chatText, bool isLeft)
	{
		GameObject gameObject = Object.Instantiate(_components.listItemTemplate.gameObject);
		// Activated explicitly because the clone copies the template's active state.
		gameObject.SetActive(value: true);
		gameObject.transform.SetParent(_components.content, worldPositionStays: false);
		gameObject.GetComponent<ChatEmojiListItem>().Populate(displayText, chatText, isLeft);
	}

	[System.Serializable]
	private class Components
	{
		public ChatEmojiListItem listItemTemplate;

		public Transform content;
	}
}
