/*
 * Coordinates the mailbox window: three Mailbox lists, the tab that decides which list selection
 * actions apply to, and the letter view. Opening the window selects the announcements tab, logs
 * analytics and requests messages. The reply rebuilds all three lists from scratch, placing each
 * letter by its saved and announcement flags, then applies server limits and sorts. Save, read and
 * delete post letter ids to the server, and claim posts attachment indices for one letter. Unread
 * counts of announcements and inbox drive the tab alerts and the navigation badge.
 */
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;
using Debug = UnityEngine.Debug;

/*
 * Main mailbox controller
 */
internal class MailboxManager : SingleWindow<MailboxManager> {

	[Serializable]
	private class Components {
		[SerializeField] internal Mailbox announcements;
		[SerializeField] internal Mailbox inbox;
		[SerializeField] internal Mailbox saved;
		/// <summary>
		/// Null until the first SelectTab. Choosing Admin leaves it pointing at the previous list.
		/// </summary>
		internal Mailbox selectedMailbox;
		[SerializeField] internal GameObject adminPanel;
		[SerializeField] internal GameObject announcementsTab;
		[SerializeField] internal GameObject inboxTab;
		[SerializeField] internal GameObject savedTab;
		[SerializeField] internal GameObject selectionPanel;
		[SerializeField] internal GameObject selectionPanelSaveButton;
		[SerializeField] internal GameObject deleteMailDialogue;
		[SerializeField] internal GameObject cannotDeleteDialogue;
		[SerializeField] internal GameObject cannontSaveDialogue;
		[SerializeField] internal MailboxLetterView mailboxLetterView;
		internal bool showingSelectionMenu;
		[SerializeField] internal NewAlertElement anouncementsNewAlertElement;
		[SerializeField] internal NewAlertElement inboxNewAlertElement;
	}

	[SerializeField] private Components _components;



	[Serializable]
	private class Prefabs {
		[SerializeField] internal MailboxLetter mailboxLetter;
	}

	[SerializeField] private Prefabs _prefabs;


	
	internal enum Tab {
		Announcements,
		Inbox,
		Saved,
		Admin
	}

	private bool _TEMPpopulated;

	/// <summary>
	/// Starts at Announcements, the enum's default, so SelectTab depends on selectedMailbox being
	/// null to run on the first call.
	/// </summary>
	private Tab _selectedTab;

	private MailboxResponse.MailboxLetterSender[] _senders;

	/// <summary>
	/// Set when an unclaimed letter blocks deletion, so hiding the dialog reopens that letter in
	/// the view.
	/// </summary>
	private MailboxLetter _attemptedToDeleteLetter;
	


	protected override void Awake() {
		base.Awake();
	}



	public override void Push(bool isModal = false) {
		base.Push(isModal);

		// Selecting a tab here gives Pop and the selection actions a mailbox even before the
		// server reply arrives.
		SelectTab(Tab.Announcements);

		// GA Analytics
		SettingsManager.mailboxEnterTimes++;
		BellaRenAnalytics.SendCohortEvent("EntryInMailbox");

		// track in commons
		if (GameStateManager.IsCommonsOutpost) {
			BellaRenAnalytics.SendCohortEvent("MiscEnterCommons");
			UGen.GALogEvent("MailboxEnterCommons");
		}

		// The request is asynchronous; the lists are rebuilt in Populate when the reply arrives.
		// On error the failure is only logged and the lists keep their contents.
		SyncWithServer();			
	}

	public override void Pop() {
		base.Pop();
		
		HideSelectionMenu();
		// Push always selects a tab first, so selectedMailbox is set here.
		_components.selectedMailbox.DeselectAllLetters();

		DisplayUnreadCount();

		_components.announcements.PopReadCount();
		_components.inbox.PopReadCount();

		var unreadLetters = _components.announcements.GetUnreadCount()
		                    + _components.inbox.GetUnreadCount();
		var unreadSavedLetters = _components.saved.GetUnreadCount();

		// GA Analytics
		UGen.GALogTimedEvent("MailboxExit", "EntryInMailbox");

		// commons stuff
		if (GameStateManager.IsCommonsOutpost && UGen.GetEventTime("MiscEnterCommons") > 0) {
			UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons");
		}
		if (GameStateManager.IsCommonsOutpost && UGen.GetEventTime("MailboxEnterCommons") > 0) {
			UGen.GALogTimedEvent("MailboxExitCommons", "MailboxEnterCommons");
		}
	}



	internal void SyncWithServer() {
		u.Server.Send<MailboxResponse>(
			"player/" + LoginManager.ugid + "/messages",
			data => {
				Populate(data);
			},
			(errors) => {
				Debug.LogError("mailboxFailed " + errors.ToString());
			}
		);
	}

	/// <summary>
	/// Save, read and delete each post the ids as repeated "message" form fields and ignore the
	/// reply. A null array sends nothing.
	/// </summary>
	internal void SaveOnServer(string[] ids) {
		if (ids == null) return;
		u.Server.Send<SocialPOST>(
			"player/" + LoginManager.ugid + "/messages/save", 
			UGen.Form("message", ids),
			null, null
		);
	}

	internal void ReadOnServer(string[] ids) {
		if (ids == null) return;
		u.Server.Send<SocialPOST>(
			"player/" + LoginManager.ugid + "/messages/read", 
			UGen.Form("message", ids),
			null, null
		);
	}

	internal void DeleteOnServer(string[] ids) {
		if (ids == null) return;
		u.Server.Send<SocialPOST>(
			"player/" + LoginManager.ugid + "/messages/delete", 
			UGen.Form("message", ids),
			null, null
		);
	}

	/// <summary>
	/// Sends each attachment index as a repeated "index" field; on success the marketplace
	/// refreshes. A null array sends nothing, while an empty one still sends a request.
	/// </summary>
	internal void ClaimOnServer(string id, int[] attachmentIndices) {
		if (attachmentIndices == null) return;
		var form = new WWWForm();
		foreach (var index in attachmentIndices) {
			form.AddField("index", index);
		}
		u.Server.Send<MailboxClaimResponse>(
			$"player/{LoginManager.ugid}/message/{id}/claim",
			form,
			(MailboxClaimResponse data) => {
				SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
			}
		);
	}



	/// <summary>
	/// Clears the lists first, so the reply replaces rather than merges. Saved takes precedence
	/// over announcement, so a saved announcement lands in the saved list. Limits are applied after
	/// intake, then each list is sorted.
	/// </summary>
	internal void Populate(MailboxResponse data) {
		ClearAll();
		
		_senders = data.senders;

		foreach (var mailboxLetterData in data.messages) {
			var mailboxLetter = CreateLetter();
			mailboxLetter.Populate(mailboxLetterData);

			// intake the letter based upon tag
			Mailbox mailbox;
			if (mailboxLetterData.saved) {
				mailbox = _components.saved;
			} else if (mailboxLetterData.announcement) {
				mailbox = _components.announcements;
			} else {
				mailbox = _components.inbox;
			}

			mailbox.IntakeLetter(mailboxLetter, false);
		}

		// counts
		_components.saved.SetMax(data.settings.saved_max);
		_components.inbox.SetMax(data.settings.messages_max);
		_components.announcements.SetMax(data.settings.announce_max);

		// sorts
		_components.saved.Sort();
		_components.inbox.Sort();
		_components.announcements.Sort();

		DisplayUnreadCount();
	}

	private MailboxLetter CreateLetter() {
		return Instantiate(_prefabs.mailboxLetter.gameObject).GetComponent<MailboxLetter>();
	}

	private void ClearAll() {
		_components.announcements.Clear();
		_components.inbox.Clear();
		_components.saved.Clear();
	}



	/// <summary>
	/// Adds the letters to the saved list as one batch. Only if that succeeds are save times
	/// stamped, status images refreshed and the ids posted. The unread display is refreshed either
	/// way.
	/// </summary>
	internal bool TrySave(MailboxLetter[] mailboxLetters) {
		var intakeSuccess = _components.saved.TryIntakeLetters(mailboxLetters);
		if (intakeSuccess) {
			var ids = new List<string>();
			foreach (var mailboxLetter in mailboxLetters) {
				// DateTime.Now.ToString uses local time in the current culture's format.
				mailboxLetter.data.saved_at = DateTime.Now.ToString();
				ids.Add(mailboxLetter.id);
				mailboxLetter.RefreshStatusImage();
			}
			SaveOnServer(ids.ToArray());
		}
		DisplayUnreadCount();
		return intakeSuccess;
	}

	/// <summary>
	/// The letter view calls this with 1 to decide whether to show its save button.
	/// </summary>
	internal bool RoomToSave(int count) {
		return _components.saved.CheckIntakeLetters(count);
	}



	public void UE_SelectAll() {
		_components.selectedMailbox.SelectAllLetters();
	}

	public void UE_DeselectAll() {
		HideSelectionMenu();
		_components.selectedMailbox.DeselectAllLetters();
	}

	public void UE_SaveSelected() {
		HideSelectionMenu();
		// A refused selection opens the cannot-save dialog; the selection is cleared in both
		// cases.
		if (!_components.selectedMailbox.TrySaveSelection()) {
			_components.cannontSaveDialogue.SetActive(true);
		}
		_components.selectedMailbox.DeselectAllLetters();
	}

	public void UE_DeleteSelected() {
		HideSelectionMenu();
		_components.selectedMailbox.DeleteSelection();
		_components.deleteMailDialogue.SetActive(false);
		_components.selectedMailbox.DeselectAllLetters();
		_components.mailboxLetterView.UE_Close();
	}

	public void UE_Exit() {
		Pop();
	}

	public void UE_ShowDeleteConfirmation() {
		// Remembers the first blocking letter, if any, and opens the cannot-delete dialog instead
		// of the confirmation.
		_attemptedToDeleteLetter = _components.selectedMailbox.CheckForUnclaimedInSelection();
		(_attemptedToDeleteLetter == null ? _components.deleteMailDialogue : _components.cannotDeleteDialogue).SetActive(true);
	}

	public void UE_HideDeleteConfirmation() {
		_components.deleteMailDialogue.SetActive(false);
		_components.cannotDeleteDialogue.SetActive(false);
		if (_attemptedToDeleteLetter != null) {
			// The blocked letter is reopened with its own holding mailbox, which may differ from
			// the current tab's list.
			_components.mailboxLetterView.Populate(_attemptedToDeleteLetter, _attemptedToDeleteLetter.holdingMailbox);
		}
		_components.selectedMailbox.DeselectAllLetters();
	}

	public void UE_ShowCannontSave(bool state) {
		_components.cannontSaveDialogue.SetActive(state);
	}

	public void UE_ShowTabAnnouncements() {
		SelectTab(Tab.Announcements);
	}

	public void UE_ShowTabInbox() {
		SelectTab(Tab.Inbox);
	}

	public void UE_ShowTabSaved() {
		SelectTab(Tab.Saved);
	}

	public void UE_ShowTabAdmin() {
		SelectTab(Tab.Admin);
	}

	/// <summary>
	/// Returns early for the current tab once a mailbox is selected. Otherwise it clears selections
	/// in every list, shows only the matching tab header and list, and points selectedMailbox at
	/// that list. Admin shows only the admin panel and hides all three lists.
	/// </summary>
	internal void SelectTab(Tab tab) {
		if (tab == _selectedTab && _components.selectedMailbox != null) {
			return;
		}
		_components.selectedMailbox?.DeselectAllLetters();
		_selectedTab = tab;
		
		_components.announcementsTab.SetActive(tab == Tab.Announcements);
		_components.inboxTab.SetActive(tab == Tab.Inbox);
		_components.savedTab.SetActive(tab == Tab.Saved);

		_components.announcements.gameObject.SetActive(tab == Tab.Announcements);
		_components.inbox.gameObject.SetActive(tab == Tab.Inbox);
		_components.saved.gameObject.SetActive(tab == Tab.Saved);

		_components.adminPanel.SetActive(tab == Tab.Admin);

		_components.announcements.DeselectAllLetters();
		_components.inbox.DeselectAllLetters();
		_components.saved.DeselectAllLetters();

		switch (tab) {
			case Tab.Announcements:
				_components.selectedMailbox = _components.announcements;
				break;
			case Tab.Inbox:
				_components.selectedMailbox = _components.inbox;
				break;
			case Tab.Saved:
				_components.selectedMailbox = _components.saved;
				break;
		}
	}

	internal void ViewLetter(MailboxLetter mailboxLetter, Mailbox mailbox) {
		_components.mailboxLetterView.Populate(mailboxLetter, mailbox);
	}

	internal void TryShowSelectionMenu() {
		if (_components.showingSelectionMenu) {
			return;
		}
		
		_components.selectionPanel.SetActive(true);
		_components.selectedMailbox.ShowSpacer(true);

		var isSaved = _components.selectedMailbox == _components.saved;
		// The save button is hidden on the Saved tab, where letters are already saved.
		_components.selectionPanelSaveButton.SetActive(!isSaved);
	}

	internal void HideSelectionMenu() {
		_components.selectionPanel.SetActive(false);
		if (_components.selectedMailbox != null) _components.selectedMailbox.ShowSpacer(false);
	}

	/// <summary>
	/// Counts only announcements and inbox, not saved. As a side effect it sets each tab alert from
	/// its own count: with 0 and 2 unread, the announcements alert goes inactive, the inbox alert
	/// goes active, and the result is 2.
	/// </summary>
	private int GetUnreadCount() {
		var unreadCount = 0;
		var announcementsUnreadCount = _components.announcements.GetUnreadCount();
		unreadCount += announcementsUnreadCount;
		var inboxUnreadCount = _components.inbox.GetUnreadCount();
		unreadCount += inboxUnreadCount;
		_components.anouncementsNewAlertElement.SetState("mailbox_announcements", announcementsUnreadCount > 0 ? NewAlertState.Active : NewAlertState.Inactive);
		_components.inboxNewAlertElement.SetState("mailbox_inbox", inboxUnreadCount > 0 ? NewAlertState.Active : NewAlertState.Inactive);
		return unreadCount;
	}

	internal void DisplayUnreadCount() {
		var unreadCount = GetUnreadCount();
		HUDBehaviour<NavigationPanel>.instance.ShowAlertFor(NavigationNotificationType.Mail, unreadCount > 0);
	}

	/// <summary>
	/// Searches the senders from the last server reply by ugid and returns an empty string when
	/// none matches.
	/// </summary>
	internal string GetSenderName(int ugid) {
		var sender = Array.Find(_senders, (s) => s.ugid == ugid);
		if (sender == null) return string.Empty;
		return sender.dname;
	}
}
