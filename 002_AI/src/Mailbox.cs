/*
 * Manages one mailbox's letter rows: it holds them under a container, tracks which are selected,
 * keeps them ordered by send time, and updates the count label and empty placeholder. Letters move
 * between mailboxes through TryIntakeLetters, which pulls each letter out of its current
 * holdingMailbox before taking it in. Selection changes pass back and forth with
 * MailboxLetter.Select and show or hide the MailboxManager selection menu. Read and delete tallies
 * build up in _data until a Pop call returns and zeroes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

internal class Mailbox : MonoBehaviour
{
	[SerializeField]
	private Components _components = default(Components);

	private Data _data = new Data();

	/// <summary>
	/// True while any letter is selected; MailboxLetter.UE_Open then toggles selection instead of
	/// opening the letter.
	/// </summary>
	internal bool selecting {
		get {
			return _components.selectedMailboxLetters.Count > 0;
		}
	}

	internal void IntakeLetter(MailboxLetter letter, bool refreshCount = false)
	{
		letter.holdingMailbox = this;
		letter.transform.SetParent(_components.letterContainer, worldPositionStays: false);
		_components.mailboxLetters.Add(letter);
		// TryIntakeLetters passes false and refreshes once after its loop.
		if (refreshCount) {
			RefreshCount();
			Sort();
		}
	}

	internal bool TryIntakeLetters(MailboxLetter[] mailboxLetters)
	{
		// All or nothing: if the whole batch does not fit, no letter moves.
		if (!CheckIntakeLetters(mailboxLetters.Length)) {
			return false;
		}
		foreach (MailboxLetter mailboxLetter in mailboxLetters) {
			// Deselecting first, while holdingMailbox still points at the source mailbox, clears
			// the letter from that mailbox's selection. After IntakeLetter reassigns
			// holdingMailbox, the deselect would go to this mailbox instead.
			mailboxLetter.Select(state: false);
			mailboxLetter.holdingMailbox.Remove(mailboxLetter);
			IntakeLetter(mailboxLetter);
			mailboxLetter.RefreshStatusImage();
		}
		RefreshCount();
		Sort();
		return true;
	}

	internal bool CheckIntakeLetters(int count)
	{
		// A maxLetters of 0 means no limit. Otherwise, with a limit of 50 and 48 letters held, 2
		// more fit but 3 do not.
		if (_components.maxLetters == 0) {
			return true;
		}
		return count + _components.mailboxLetters.Count <= _components.maxLetters;
	}

	internal void SelectAllLetters()
	{
		SelectAllLetters(state: true);
	}

	internal void DeselectAllLetters()
	{
		SelectAllLetters(state: false);
	}

	private void SelectAllLetters(bool state)
	{
		foreach (MailboxLetter mailboxLetter in _components.mailboxLetters) {
			if (state) {
				SelectLetter(mailboxLetter);
			} else {
				DeselectLetter(mailboxLetter);
			}
		}
	}

	internal void SelectLetter(MailboxLetter mailboxLetter)
	{
		mailboxLetter.Select(state: true);
		// Letter.Select calls back into this method, so the Contains check keeps the letter from
		// being listed twice.
		if (!_components.selectedMailboxLetters.Contains(mailboxLetter)) {
			_components.selectedMailboxLetters.Add(mailboxLetter);
		}
		SingleWindow<MailboxManager>.instance.TryShowSelectionMenu();
	}

	internal void DeselectLetter(MailboxLetter mailboxLetter)
	{
		mailboxLetter.Select(state: false);
		_components.selectedMailboxLetters.Remove(mailboxLetter);
		if (_components.selectedMailboxLetters.Count == 0) {
			SingleWindow<MailboxManager>.instance.HideSelectionMenu();
		}
	}

	internal void DeleteSelection()
	{
		// Each selected letter is unlisted and destroyed and its id collected; all ids go to the
		// server in one call, and their number is added to the deleted tally.
		List<string> letterIds = new List<string>();
		foreach (MailboxLetter selectedMailboxLetter in _components.selectedMailboxLetters) {
			_components.mailboxLetters.Remove(selectedMailboxLetter);
			letterIds.Add(selectedMailboxLetter.Delete());
		}
		_components.selectedMailboxLetters.Clear();
		SingleWindow<MailboxManager>.instance.DeleteOnServer(letterIds.ToArray());
		RefreshCount();
		_data.deletedCount += letterIds.Count();
	}

	internal bool TrySaveSelection()
	{
		return SingleWindow<MailboxManager>.instance.TrySave(_components.selectedMailboxLetters.ToArray());
	}

	internal MailboxLetter CheckForUnclaimedInSelection()
	{
		foreach (MailboxLetter selectedMailboxLetter in _components.selectedMailboxLetters) {
			if (!selectedMailboxLetter.CheckUnclaimed()) {
				return selectedMailboxLetter;
			}
		}
		return null;
	}

	internal void Sort()
	{
		// Orders oldest first by sentAt. Moving each letter to first sibling in that order puts
		// the newest first, so A, B, C sent in that order display as C, B, A, with the spacer kept
		// last.
		_components.mailboxLetters = _components.mailboxLetters.OrderBy((MailboxLetter x) => x.data.sentAt).ToList();
		foreach (MailboxLetter mailboxLetter in _components.mailboxLetters) {
			mailboxLetter.transform.SetAsFirstSibling();
		}
		_components.spacer.transform.SetAsLastSibling();
	}

	internal void Clear()
	{
		foreach (MailboxLetter mailboxLetter in _components.mailboxLetters) {
			UnityEngine.Object.Destroy(mailboxLetter.gameObject);
		}
		_components.mailboxLetters.Clear();
		_components.selectedMailboxLetters.Clear();
	}

	internal void Remove(MailboxLetter mailboxLetter)
	{
		_components.selectedMailboxLetters.Remove(mailboxLetter);
		_components.mailboxLetters.Remove(mailboxLetter);
		RefreshCount();
	}

	internal void RefreshCount()
	{
		// The counter is shown only when a limit is set, as in "12/50".
		_components.countText.gameObject.SetActive(_components.maxLetters != 0);
		_components.countText.text = _components.mailboxLetters.Count + "/" + _components.maxLetters;
		_components.empty.SetActive(_components.mailboxLetters.Count == 0);
	}

	internal int GetUnreadCount()
	{
		int unreadCount = 0;
		foreach (MailboxLetter mailboxLetter in _components.mailboxLetters) {
			if (!mailboxLetter.read) {
				unreadCount++;
			}
		}
		return unreadCount;
	}

	internal int GetUnclaimedCount()
	{
		int unclaimedCount = 0;
		foreach (MailboxLetter mailboxLetter in _components.mailboxLetters) {
			if (!mailboxLetter.data.claimed) {
				unclaimedCount++;
			}
		}
		return unclaimedCount;
	}

	internal void ShowSpacer(bool state)
	{
		_components.spacer.SetActive(state);
	}

	internal void SetMax(int value)
	{
		_components.maxLetters = value;
		RefreshCount();
	}

	internal void ReadUnreadLetter()
	{
		_data.readCount++;
	}

	internal int PopReadCount()
	{
		// Returns the tally and resets it, so each read is reported once.
		int readCount = _data.readCount;
		_data.readCount = 0;
		return readCount;
	}

	internal int PopDeletedCount()
	{
		int deletedCount = _data.deletedCount;
		_data.deletedCount = 0;
		return deletedCount;
	}

	internal MailboxLetter GetNext(MailboxLetter mailboxLetterListItem)
	{
		// Next is the preceding list index, the older letter, shown after this one; the oldest
		// letter, at index 0, has no next.
		int position = FindLetterPosition(mailboxLetterListItem);
		if (position != 0) {
			return _components.mailboxLetters[position - 1];
		}
		return null;
	}

	internal MailboxLetter GetPrevious(MailboxLetter mailboxLetterListItem)
	{
		int position = FindLetterPosition(mailboxLetterListItem);
		// Previous is the following list index, the newer letter, shown before this one; the
		// newest, last in the list, has none.
		if (position != _components.mailboxLetters.Count - 1) {
			return _components.mailboxLetters[position + 1];
		}
		return null;
	}

	private int FindLetterPosition(MailboxLetter mailboxLetterListItem)
	{
		for (int i = 0; i < _components.mailboxLetters.Count; i++) {
			if (_components.mailboxLetters[i] == mailboxLetterListItem) {
				return i;
			}
		}
		// A letter that is not found is treated as position 0.
		return 0;
	}

	[Serializable]
	private class Components
	{
		[SerializeField]
		internal RectTransform letterContainer;

		[SerializeField]
		internal int maxLetters;

		[SerializeField]
		internal TextMeshProUGUI countText;

		[SerializeField]
		internal GameObject empty;

		[SerializeField]
		internal GameObject spacer;

		internal List<MailboxLetter> mailboxLetters = new List<MailboxLetter>();

		internal List<MailboxLetter> selectedMailboxLetters = new List<MailboxLetter>();
	}

	private class Data
	{
		internal int readCount;

		internal int deletedCount;
	}
}
