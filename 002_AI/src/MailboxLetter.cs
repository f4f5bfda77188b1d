/*
 * One mailbox letter row: it renders a letter's data, picks a status icon from its flags, and
 * routes clicks either to opening the letter or to toggling selection in its holding mailbox. Read
 * and claim actions update the local data first and then notify MailboxManager.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class MailboxLetter : MonoBehaviour
{
	internal MailboxResponse.MailboxLetterData data;

	internal Mailbox holdingMailbox;

	[SerializeField]
	private Components _components = default(Components);

	internal bool announcement {
		get {
			return data.announcement;
		}
	}

	internal bool saved {
		get {
			return data.saved;
		}
	}

	internal string id {
		get {
			return data.id;
		}
	}

	internal bool read {
		get {
			return data.read;
		}
	}

	internal void Populate(MailboxResponse.MailboxLetterData data)
	{
		this.data = data;
		_components.fromText.text = SingleWindow<MailboxManager>.instance.GetSenderName(data.sender);
		_components.dateText.text = data.sentAt.ToShortDateString();
		_components.subjectText.text = data.subject;
		_components.expirationText.text = data.expiresAt;
		RefreshStatusImage();
	}

	internal void RefreshStatusImage()
	{
		// Later checks override earlier ones, so saved beats unclaimed, which beats read or
		// unread; a saved, unclaimed letter shows the heart.
		Sprite sprite = data.read ? _components.read : _components.unread;
		if (!data.claimed) {
			sprite = _components.present;
		}
		if (data.saved) {
			sprite = _components.heart;
		}
		_components.status.sprite = sprite;
	}

	internal void MarkAsRead()
	{
		if (!read) {
			data.read_at = DateTime.Now.ToString();
			SingleWindow<MailboxManager>.instance.ReadOnServer(new string[] { id });
			RefreshStatusImage();
		}
	}

	public void UE_Open()
	{
		if (holdingMailbox.selecting) {
			UE_Select();
		} else {
			SingleWindow<MailboxManager>.instance.ViewLetter(this, holdingMailbox);
		}
	}

	public void UE_Select()
	{
		Select(!_components.selected);
	}

	private void Select()
	{
		Select(state: true);
	}

	private void Deselect()
	{
		Select(state: false);
	}

	internal void Select(bool state)
	{
		// The flag is set before calling the mailbox, whose SelectLetter or DeselectLetter calls
		// back here. That second call finds the state already matching and returns, which ends the
		// loop.
		if (_components.selected != state) {
			_components.selected = state;
			if (state) {
				holdingMailbox.SelectLetter(this);
			} else {
				holdingMailbox.DeselectLetter(this);
			}
			_components.selection.SetActive(state);
			_components.checkmark.SetActive(state);
		}
	}

	internal string Delete()
	{
		// The id is read from the data field, which can still be read after Destroy is requested.
		UnityEngine.Object.Destroy(base.gameObject);
		return data.id;
	}

	internal bool CheckUnclaimed()
	{
		// Returns the claimed flag unchanged; Mailbox.CheckForUnclaimedInSelection looks for
		// letters where this is false.
		return data.claimed;
	}

	internal void Claim()
	{
		// Claims every attachment: with three attachments the server receives indices 0, 1 and 2,
		// and with none an empty array is still sent.
		System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
		for (int i = 0; i < data.attachments.Length; i++) {
			list.Add(i);
			data.attachments[i].claimed_at = DateTime.Now.ToString();
		}
		RefreshStatusImage();
		SingleWindow<MailboxManager>.instance.ClaimOnServer(data.id, list.ToArray());
	}

	[Serializable]
	private class Components
	{
		[SerializeField]
		internal Sprite present;

		[SerializeField]
		internal Sprite heart;

		[SerializeField]
		internal Sprite read;

		[SerializeField]
		internal Sprite unread;

		[SerializeField]
		internal GameObject selection;

		[SerializeField]
		internal GameObject checkmark;

		[SerializeField]
		internal Image status;

		[SerializeField]
		internal TextMeshProUGUI fromText;

		[SerializeField]
		internal TextMeshProUGUI dateText;

		[SerializeField]
		internal TextMeshProUGUI subjectText;

		[SerializeField]
		internal TextMeshProUGUI expirationText;

		internal bool selected;
	}
}
