/*
 * Submission window for one level, named by daldatecName. Open pushes the window, then picks a
 * dialog from the records the save manager returns for that name. No record gives the confirm
 * dialog, and a published record gives the update dialog. A pending record gives the confirm
 * dialog when the level is also saved on disk, and the status dialog otherwise. Submit hands the
 * name to the save manager, whose callbacks OnSuccess or OnError switch dialogs. daldatecName must
 * be set before Open, since both the text and the choice read it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Diagnostics.CodeAnalysis;
using DarkTonic.MasterAudio;

/// <summary>
/// Submission window for a level. It picks confirm, update or status from what records exist for
/// daldatecName.
/// </summary>
public class MobileSubmissionController : SingleWindow<MobileSubmissionController>
{
    /// <summary>
    /// The bracketed tokens are placeholders that UpdateText replaces with the name, date and
    /// status.
    /// </summary>
    private const string confirmHeaderText = "You've selected \"[DALDATEC Name]\" for upload";
    private const string statusHeaderText = "\"[DALDATEC Name]\" was submitted on [Date]";
    private const string updateHeaderText = "\"[DALDATEC Name]\" was published on [Date]\nIt's live and playable by the community.";

    private const string statusBodyText = "Review is [Status]";

    // formatting strings
    private const string daldatecNameString = "[DALDATEC Name]";
    private const string submissionDateString = "[Date]";
    private const string submissionStatusString = "[Status]";

    // possible states of the submission
    private const string submissionStatusUnsubmitted = "Unsubmitted";
    private const string submissionStatusPending = "Pending";
    private const string submissionStatusApproved = "Approved";
    private const string submissionStatusDenied = "Denied";

    // potential dialogs to show the user
    public GameObject confirmDialog;
    public GameObject successDialog;
    public GameObject errorDialog;
    public GameObject statusDialog;
    public GameObject updateDialog;
    // potential dialog text
    public TextMeshProUGUI confirmHeader;
    public TextMeshProUGUI statusHeader;
    public TextMeshProUGUI statusBody;
    public TextMeshProUGUI updateHeader;

    [SerializeField] private GameObject[] titles;

    [NonSerialized] public string daldatecName;

    [NonSerialized] public GameObject menuToReopen;

    /// <summary>
    /// Each read asks the save manager again, so one OnOpen looks the records up several times and
    /// reflects their state at each moment.
    /// </summary>
    private LevelRecord daldatecRecordActivated
    {
        get
        {
            return SingleMonoBehaviour<SaveLoadManager>.instance.GetApprovedLevelRecord(daldatecName);
        }
    }

    private LevelRecord daldatecRecordUnactivated
    {
        get
        {
            return SingleMonoBehaviour<SaveLoadManager>.instance.GetUnapprovedLevelRecord(daldatecName);
        }
    }

    public string submissionDateLabel
    {
        get
        {
            // Prefers the published record's creation date, then the pending one's. With neither
            // it is empty, so the status header ends right after "submitted on ".
            return daldatecRecordActivated?.createdAt.ToShortDateString()
                ?? daldatecRecordUnactivated?.createdAt.ToShortDateString()
                ?? "";
        }
    }

    public string submissionStatus
    {
        get
        {
            // Only three states come out of this: a published record wins over a pending one, and
            // with neither the level counts as unsubmitted.
            if (daldatecRecordActivated != null) return submissionStatusApproved;
            else if (daldatecRecordUnactivated != null) return submissionStatusPending;
            else return submissionStatusUnsubmitted;
        }
    }

    public void UpdateText()
    {

        confirmHeader.text = confirmHeaderText.Replace(daldatecNameString, daldatecName);
        statusHeader.text = statusHeaderText.Replace(daldatecNameString, daldatecName).Replace(submissionDateString, submissionDateLabel);
        statusBody.text = statusBodyText.Replace(submissionStatusString, submissionStatus);
        updateHeader.text = updateHeaderText.Replace(daldatecNameString, daldatecName).Replace(submissionDateString, submissionDateLabel);
    }

    public void Submit()
    {
        SingleMonoBehaviour<SaveLoadManager>.instance
            .SubmitLevel(daldatecName, OnSuccess, OnError);
    }

    public void OnSuccess()
    {
        OpenSuccessDialog();
    }

    public void OnError()
    {
        OpenErrorDialog();
    }

    private void OnOpen()
    {
        UpdateText();
        if (submissionStatus == submissionStatusUnsubmitted)
        {
            OpenConfirmDialog();
            return;
        }

        if (submissionStatus == submissionStatusApproved)
        {
            OpenUpdateDialog();
            return;
        }

        // A pending level that still exists on disk can be submitted again, so it gets the confirm
        // dialog instead of the status one.
        if (SaveLoadManager.DoesLevelExistOnDisk(daldatecName))
        {
            OpenConfirmDialog();
            return;
        }
        OpenStatusDialog();
    }

    public void OpenConfirmDialog()
    {
        // Calling HideAll first leaves exactly one dialog showing after each Open call.
        HideAll();
        confirmDialog.SetActive(true);
    }

    public void OpenUpdateDialog()
    {
        HideAll();
        updateDialog.SetActive(true);
    }

    public void OpenStatusDialog()
    {
        HideAll();
        statusDialog.SetActive(true);
    }

    public void OpenSuccessDialog()
    {
        HideAll();
        successDialog.SetActive(true);
    }

    public void OpenErrorDialog()
    {
        HideAll();
        errorDialog.SetActive(true);
    }

    void HideAll()
    {
        confirmDialog.SetActive(false);
        updateDialog.SetActive(false);
        statusDialog.SetActive(false);
        successDialog.SetActive(false);
        errorDialog.SetActive(false);
    }

    public void Open()
    {
        // The text refresh and dialog choice run after the push, on every opening.
        Push(false);
        OnOpen();
    }

    public void OpenWithNewAccount()
    {
        // This only activates the object; it neither pushes the window nor refreshes the text or
        // the dialog choice.
        gameObject.SetActive(true);
    }

    public void Close()
    {
        // The stored menu is shown again once and then forgotten, before the window is popped.
        if (menuToReopen != null)
        {
            menuToReopen.SetActive(true);
            menuToReopen = null;
        }
        Pop();
    }
}
