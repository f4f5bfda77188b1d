/*
 * Drives the upload dialogs for one level. Open activates the object, fills the header and status
 * texts from the approved and unapproved save records for daldatecName, and pushes one dialog
 * chosen by the level's review state. Submit hands the name to the save manager, whose success or
 * error callback replaces the top window with the matching dialog. Close only reactivates a menu
 * that a caller stored in menuToReopen.
 */
using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Submission dialogs for a level. daldatecName must be set before Open, since every record lookup and
/// text uses it.
/// </summary>
public class DaldatecSubmissionMenuController : SingleMonoBehaviour<DaldatecSubmissionMenuController> {
	public GameObject confirmDialog;
	public GameObject successDialog;
	public GameObject errorDialog;
	public GameObject statusDialog;
	public GameObject updateDialog;

	public TextMeshProUGUI confirmHeader;
	public TextMeshProUGUI statusHeader;
	public TextMeshProUGUI statusBody;
	public TextMeshProUGUI updateHeader;

	[SerializeField]
	GameObject[] titles;

	/// <summary>
	/// Both record properties query the save manager on every read, so each status or date check
	/// looks the record up again.
	/// </summary>
	LevelRecord daldatecRecordActivated { get { return SaveLoadManager.instance.GetApprovedLevelRecord(daldatecName); } }
	LevelRecord daldatecRecordUnactivated { get { return SaveLoadManager.instance.GetUnapprovedLevelRecord(daldatecName); } }

	[NonSerialized]
	public string daldatecName;
	/// <summary>
	/// Prefers the approved record's date, falls back to the unapproved one, and yields an empty
	/// string when neither exists.
	/// </summary>
	public string submissionDateLabel { get { return daldatecRecordActivated?.createdAt.ToShortDateString() ?? daldatecRecordUnactivated?.createdAt.ToShortDateString() ?? ""; } }
	/// <summary>
	/// Approved wins over pending: if both records exist the status is Approved, and with neither
	/// it is Unsubmitted.
	/// </summary>
	public string submissionStatus { get { return daldatecRecordActivated != null ? submissionStatusApproved : daldatecRecordUnactivated != null ? submissionStatusPending : submissionStatusUnsubmitted; } }

	const string confirmHeaderText = "You've selected \"[DALDATEC Name]\" for upload";
	const string statusHeaderText = "\"[DALDATEC Name]\" was submitted on [Date]";
	const string updateHeaderText = "\"[DALDATEC Name]\" was published on [Date]\nIt's live and playable by the community.";
	const string statusBodyText = "Review is [Status]";
	const string daldatecNameString = "[DALDATEC Name]";
	const string submissionDateString = "[Date]";
	const string submissionStatusString = "[Status]";
	const string submissionStatusUnsubmitted = "Unsubmitted";
	const string submissionStatusPending = "Pending";
	const string submissionStatusApproved = "Approved";
	const string submissionStatusDenied = "Denied";

	protected override void Awake () {
		base.Awake();
		// Starts hidden until Open or OpenWithNewAccount activates it.
		gameObject.SetActive(false);
	}

	public void UseStandardTitle (bool useStandard) {
		// Expects at least two entries: index 0 is shown for the standard title and index 1
		// otherwise.
		titles[0].SetActive(useStandard);
		titles[1].SetActive(!useStandard);
	}

	public void UpdateText () {
		confirmHeader.text = confirmHeaderText.Replace(daldatecNameString, daldatecName);
		statusHeader.text = statusHeaderText.Replace(daldatecNameString, daldatecName).Replace(submissionDateString, submissionDateLabel);
		statusBody.text = statusBodyText.Replace(submissionStatusString, submissionStatus);
		updateHeader.text = updateHeaderText.Replace(daldatecNameString, daldatecName).Replace(submissionDateString, submissionDateLabel);
	}

	public void Submit () {
		SaveLoadManager.instance.SubmitLevel(daldatecName, OnSuccess, OnError);
	}

	public void OnSuccess () {
		WindowManager.WindowReplaceTop(successDialog.GetComponent<Window>());
	}

	public void OnError () {
		WindowManager.WindowReplaceTop(errorDialog.GetComponent<Window>());
	}

	void OnOpen () {
		UpdateText();
		// A pending level that still exists on disk goes back to the confirm dialog; a pending
		// level with no disk copy only shows its status.
		if (submissionStatus == submissionStatusUnsubmitted) {
			WindowManager.WindowPush(confirmDialog.GetComponent<Window>());
		}
		else if (submissionStatus == submissionStatusApproved) {
			WindowManager.WindowPush(updateDialog.GetComponent<Window>());
		}
		else if (SaveLoadManager.DoesLevelExistOnDisk(daldatecName)) {
			WindowManager.WindowPush(confirmDialog.GetComponent<Window>());
		}
		else {
			WindowManager.WindowPush(statusDialog.GetComponent<Window>());
		}
		ViveControllerInput.UpdateCanvases();
	}

	public void Open () {
		gameObject.SetActive(true);
		OnOpen();
		// Set after the dialog push, so a title left by OpenWithNewAccount is reset to the
		// standard one.
		UseStandardTitle(true);
	}

	public void OpenWithNewAccount () {
		gameObject.SetActive(true);
		// Unlike Open, this pushes no dialog and leaves the header texts as they were.
		UseStandardTitle(false);
	}

	[NonSerialized]
	public GameObject menuToReopen;
	public void Close () {
		// The stored menu is cleared after reopening, so a second Close does nothing until a
		// caller sets menuToReopen again.
		if (menuToReopen != null) {
			menuToReopen.SetActive(true);
			menuToReopen = null;
		}
	}
}
