/*
 * Drives one reusable admin confirmation modal for moderating a level record. Each Open*Dialog
 * method does the same setup: it shows the modal, disables the admin index window's CanvasGroup,
 * and picks which option groups are visible. It also fills the header, subheader and editable
 * comment text, stores the target in levelRecord, and rewires the accept button. Clicking accept
 * runs the wired action methods in the order they were added; these build new tag or feature
 * arrays or call SaveLoadManager, then call Close, which re-enables the index window and hides the
 * modal. Quickmatch actions read two toggles, index 0 for the "quickmatch" tag and index 1 for
 * "quickmatchai", and Update keeps accept disabled while no visible toggle is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one target record at a time, so an Open* method must run before accept is clicked, since
/// every action reads levelRecord.
/// </summary>
public class AdminActionModal : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI header;

    [SerializeField]
    private TextMeshProUGUI subHeader;

    [SerializeField]
    private TMP_InputField commentField;



    [SerializeField]
    private TextMeshProUGUI acceptButtonLabel;

    [SerializeField]
    private Button acceptButton;


    [SerializeField]
    private GameObject rejectGroup;

    [SerializeField]
    private UnityEngine.UI.Toggle[] rejectOptions;


    [SerializeField]
    private GameObject quickmatchGroup;

    /// <summary>
    /// Index 0 maps to the "quickmatch" tag and index 1 to "quickmatchai"; the dialogs index both
    /// directly, so the array needs at least two entries.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Toggle[] quickMatchOptions;


    [SerializeField]
    private UnityEngine.UI.Toggle sendEmail;



    /// <summary>
    /// Record the next accept acts on; every Open* method sets it, and the action methods read it
    /// when clicked, not when wired.
    /// </summary>
    LevelRecord levelRecord;
    /// <summary>
    /// Set only through ToggleQuickmatchOptions; Update reads it each frame to decide whether
    /// accept depends on the toggles.
    /// </summary>
    bool isQuickmatch = false;
    bool isReject = false;

    /// <summary>
    /// Approval acts on the grid element's unactivated record; with isQuickmatch the accept button
    /// first tags the record for quickmatch and then approves it.
    /// </summary>
    public void OpenApproveDialog(LevelGridElement menuItem, bool isQuickmatch)
    {
        gameObject.SetActive(true);
        // Blocks input to the admin index behind the modal until Close restores it.
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        
        if (isQuickmatch)
        {
            header.SetText("Approve this DALDATEC for Quickmatch!");
            subHeader.SetText("This will publish the DALDATEC to the public and activate it for rating and PLAY and add it to the QUICKMATCH Kiosk.");
            // The body text stays editable, and the email listener reads commentField.text at
            // click time, so the admin's edited text is what gets passed.
            commentField.text = approveForQuickmatchBody;

            ToggleQuickmatchOptions(true);
            foreach (var option in quickMatchOptions) option.gameObject.SetActive(true);

            // Clears listeners added by earlier dialogs on this shared button, so one click never
            // also runs a previous dialog's action; inspector-assigned persistent listeners are
            // not affected by RemoveAllListeners.
            acceptButton.onClick.RemoveAllListeners();
            // Listeners run in the order added: ApproveForQuickmatch writes the tags, then
            // ApproveForGeneral approves. Both call Close, and levelRecord stays set in between,
            // so the second call still has its target.
            acceptButton.onClick.AddListener(ApproveForQuickmatch);
            acceptButton.onClick.AddListener(ApproveForGeneral);
            acceptButton.onClick.AddListener(() => { SendEmail(approveForQuickmatchSubject, commentField.text); });
        }
        else
        {
            header.SetText("Approve this DALDATEC");
            subHeader.SetText("This will publish the DALDATEC to the public and activate it for rating and PLAY.");
            commentField.text = approveForGeneralBody;

            ToggleQuickmatchOptions(false);

            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(ApproveForGeneral);
            acceptButton.onClick.AddListener(() => { SendEmail(approveForGeneralSubject, commentField.text); });
        }

        // Assigning after wiring works because the listeners read this field only when clicked.
        levelRecord = menuItem.unactivated;

        acceptButtonLabel.SetText("Approve");
    }

    /// <summary>
    /// Sets up the same quickmatch tag add/remove actions as OpenQuickmatchDialog, on the activated
    /// record.
    /// </summary>
    public void OpenRankedDialog(LevelGridElement menuItem, bool isAdding)
    {
        gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        ToggleQuickmatchOptions(true);
        levelRecord = menuItem.activated;

        if (isAdding)
        {
            header.SetText("Add this DALDATEC to Quickmatch");
            subHeader.SetText("This will Add the DALDATEC to Quickmatch.");
            commentField.text = addToQuickmatchBody;

            // Adding shows both tag toggles so either or both tags can be chosen.
            quickMatchOptions[0].gameObject.SetActive(true);
            quickMatchOptions[1].gameObject.SetActive(true);

            acceptButtonLabel.SetText("Approve");
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(ApproveForQuickmatch);
            acceptButton.onClick.AddListener(() => { SendEmail(addToQuickmatchSubject, commentField.text); });
        }
        else
        {
            header.SetText("Remove this DALDATEC from Quickmatch");
            subHeader.SetText("This will Remove the DALDATEC from Quickmatch.");
            commentField.text = removeFromQuickmatchBody;

			// Removing shows only the toggles whose tag the record already has and pre-ticks them,
			// so unticking one keeps that tag. Example: tags ["quickmatch"] shows toggle 0 ticked
			// and hides toggle 1.
			var q = levelRecord.HasTag("quickmatch");
			var qai = levelRecord.HasTag("quickmatchai");
			quickMatchOptions[0].gameObject.SetActive(q);
            quickMatchOptions[0].isOn = q;

			quickMatchOptions[1].gameObject.SetActive(qai);
			quickMatchOptions[1].isOn = qai;

			acceptButtonLabel.SetText("Remove");
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(RemoveFromQuickmatch);
            acceptButton.onClick.AddListener(() => { SendEmail(removeFromQuickmatchSubject, commentField.text); });
        }
    }

	/// <summary>
	/// Add mode tags the activated record through ApproveForQuickmatch; remove mode strips the
	/// ticked tags through RemoveFromQuickmatch.
	/// </summary>
	public void OpenQuickmatchDialog(LevelGridElement menuItem, bool isAdding)
	{
		gameObject.SetActive(true);
		SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
		ToggleRejectOptions(false);
		ToggleQuickmatchOptions(true);
		levelRecord = menuItem.activated;

		if (isAdding)
		{
			header.SetText("Add this DALDATEC to Quickmatch");
			subHeader.SetText("This will Add the DALDATEC to Quickmatch.");
			commentField.text = addToQuickmatchBody;

			quickMatchOptions[0].gameObject.SetActive(true);
			quickMatchOptions[1].gameObject.SetActive(true);

			acceptButtonLabel.SetText("Approve");
			acceptButton.onClick.RemoveAllListeners();
			acceptButton.onClick.AddListener(ApproveForQuickmatch);
			acceptButton.onClick.AddListener(() => { SendEmail(addToQuickmatchSubject, commentField.text); });
		}
		else
		{
			header.SetText("Remove this DALDATEC from Quickmatch");
			subHeader.SetText("This will Remove the DALDATEC from Quickmatch.");
			commentField.text = removeFromQuickmatchBody;

			var q = levelRecord.HasTag("quickmatch");
			var qai = levelRecord.HasTag("quickmatchai");
			quickMatchOptions[0].gameObject.SetActive(q);
			quickMatchOptions[0].isOn = q;

			quickMatchOptions[1].gameObject.SetActive(qai);
			quickMatchOptions[1].isOn = qai;

			acceptButtonLabel.SetText("Remove");
			acceptButton.onClick.RemoveAllListeners();
			acceptButton.onClick.AddListener(RemoveFromQuickmatch);
			acceptButton.onClick.AddListener(() => { SendEmail(removeFromQuickmatchSubject, commentField.text); });
		}
	}

	/// <summary>
	/// Adds or removes the "staff" entry in the activated record's feature array; the quickmatch
	/// group is hidden, so Update leaves accept enabled.
	/// </summary>
	public void OpenFeaturedDialog(LevelGridElement menuItem, bool isAdding)
    {
        gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        ToggleQuickmatchOptions(false);
        levelRecord = menuItem.activated;

        if (isAdding)
        {
            header.SetText("Feature this DALDATEC");
            subHeader.SetText("This will Add the DALDATEC to the Featured list");
            commentField.text = addToFeaturedBody;

            acceptButtonLabel.SetText("Approve");
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(ApproveForFeatured);
            acceptButton.onClick.AddListener(() => { SendEmail(addToFeaturedSubject, commentField.text); });
        }
        else
        {
            header.SetText("Remove this DALDATEC from the Featured list");
            subHeader.SetText("This will Remove the DALDATEC from the Featured list");
            commentField.text = removeFromFeaturedBody;

            acceptButtonLabel.SetText("Remove");
            acceptButton.onClick.RemoveAllListeners();
            acceptButton.onClick.AddListener(RemoveFromFeatured);
            acceptButton.onClick.AddListener(() => { SendEmail(removeFromFeaturedSubject, commentField.text); });
        }
    }

    /// <summary>
    /// Acts on the unactivated record and wires RequestChanges followed by the email listener.
    /// </summary>
    public void OpenRequestChangesDialog(LevelGridElement menuItem)
    {
       gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        ToggleQuickmatchOptions(false);
        levelRecord = menuItem.unactivated;

        header.SetText("Request changes for this DALDATEC");
        subHeader.SetText("This will remove the DALDATEC for review and notify the owner that changes are needed.");
        commentField.text = requestChangesBody;

        acceptButtonLabel.SetText("Request");
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(RequestChanges);
        acceptButton.onClick.AddListener(() => { SendEmail(requestChangesSubject, commentField.text); });
    }

    /// <summary>
    /// Only dialog that shows rejectGroup; Reject passes UIManager.Refresh to RejectLevel.
    /// </summary>
    public void OpenRejectDialog(LevelGridElement menuItem)
    {
        gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(true);
        ToggleQuickmatchOptions(false);
        levelRecord = menuItem.unactivated;

        header.SetText("Reject this DALDATEC");
        subHeader.SetText("This will remove the DALDATEC for review and notify the owner of the rejection.");
        commentField.text = rejectSubmissionBody;

        acceptButtonLabel.SetText("Reject");
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(Reject);
        acceptButton.onClick.AddListener(() => { SendEmail(rejectSubmissionSubject, commentField.text); });
    }

    /// <summary>
    /// Targets the activated record; Delete passes null where Reject passes UIManager.Refresh.
    /// </summary>
    public void OpenDeleteDialog(LevelGridElement menuItem)
    {
        gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        ToggleQuickmatchOptions(false);
        levelRecord = menuItem.activated;

        header.SetText("Delete this DALDATEC");
        subHeader.SetText("This will remove the DALDATEC from the index completely. This is a destructive action that cannot be undone.");
        commentField.text = deleteSubmissionBody;

        acceptButtonLabel.SetText("Delete");
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(Delete);
        acceptButton.onClick.AddListener(() => { SendEmail(deleteSubmissionSubject, commentField.text); });
    }

    public void OpenDeactivateDialog(LevelGridElement menuItem)
    {
        gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        ToggleQuickmatchOptions(false);
        levelRecord = menuItem.activated;

        header.SetText("Deactivate this DALDATEC");
        subHeader.SetText("This will remove the DALDATEC from the public index and will only be viewable by its owner and by admins.");
        commentField.text = deactivateSubmissionBody;

        acceptButtonLabel.SetText("Deactivate");
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(Deactivate);
        acceptButton.onClick.AddListener(() => { SendEmail(deactivateSubmissionSubject, commentField.text); });
    }

    /// <summary>
    /// Wires only Archive, with no email listener, and does not refill the comment field.
    /// </summary>
    public void OpenArchiveDialog(LevelGridElement menuItem)
    {
        gameObject.SetActive(true);
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = false;
        ToggleRejectOptions(false);
        ToggleQuickmatchOptions(false);
        levelRecord = menuItem.activated;

        header.SetText("Archive this DALDATEC");
        subHeader.SetText("This will remove the DALDATEC from the index completely. It will require back-end support to retrieve.");

        acceptButtonLabel.SetText("Archive");
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(Archive);
    }

    /// <summary>
    /// Hands SaveLoadManager a new object built from levelRecord, then closes; in the quickmatch
    /// approve flow it runs after ApproveForQuickmatch.
    /// </summary>
    public void ApproveForGeneral()
    {
        SaveLoadManager.instance.ApproveLevel(new(levelRecord));
        Close();
    }

    public void ApproveForQuickmatch()
    {
        // Copies the tags into a new list so the record's own array is not edited in place,
        // falling back to an empty list when the record or its tags are null.
        var tags = levelRecord != null && levelRecord.tags != null ? new List<string>(levelRecord?.tags) : new List<string>();
        // Each ticked toggle adds its tag once. Example: tags ["x","quickmatch"] with both toggles
        // ticked becomes ["x","quickmatch","quickmatchai"].
        if (quickMatchOptions[0].isOn && !tags.Contains("quickmatch"))
        {
            tags.Add("quickmatch");
        }

        if (quickMatchOptions[1].isOn && !tags.Contains("quickmatchai"))
        {
            tags.Add("quickmatchai");
        }

        // The feature array is passed through unchanged; only the tags change.
        SaveLoadManager.instance.SetTagsAndFeatures(levelRecord, tags.ToArray(), levelRecord.feature);
        Close();
    }

    public void RemoveFromQuickmatch()
    {
        // Same null-guarded copy as in ApproveForQuickmatch.
        var tags = levelRecord != null && levelRecord.tags != null ? new List<string>(levelRecord?.tags) : new List<string>();
        // List.Remove drops only the first match and does nothing when the tag is absent. Example:
        // ["quickmatch","quickmatchai"] with only toggle 0 ticked becomes ["quickmatchai"].
        if (quickMatchOptions[0].isOn)
        {
            tags.Remove("quickmatch");
        }

        if (quickMatchOptions[1].isOn)
        {
            tags.Remove("quickmatchai");
        }

        SaveLoadManager.instance.SetTagsAndFeatures(levelRecord, tags.ToArray(), levelRecord.feature);
        Close();
    }

    public void ApproveForFeatured()
    {
        // Copies the feature array, or starts empty if it or the record is null, and adds "staff"
        // only when absent, so repeated approvals never duplicate it.
        var feature = levelRecord != null && levelRecord.feature != null ? new List<string>(levelRecord?.feature) : new List<string>();
        if (!feature.Contains("staff"))
        {
            feature.Add("staff");
        }

        // Tags pass through unchanged; only the features change.
        SaveLoadManager.instance.SetTagsAndFeatures(levelRecord, levelRecord.tags, feature.ToArray());
        Close();
    }

    public void RemoveFromFeatured()
    {
        var feature = levelRecord != null && levelRecord.feature != null ? new List<string>(levelRecord?.feature) : new List<string>();
        // Removes the first "staff" entry; a record without it is saved with its features
        // unchanged.
        feature.Remove("staff");

        SaveLoadManager.instance.SetTagsAndFeatures(levelRecord, levelRecord.tags, feature.ToArray());
        Close();
    }



    public void RequestChanges()
    {
        Close();
    }


    public void Reject()
    {
        // UIManager.Refresh is passed to RejectLevel as its second argument.
        SaveLoadManager.instance.RejectLevel(new(levelRecord), UIManager.Refresh);
        Close();
    }

    public void Delete()
    {
        SaveLoadManager.instance.DeleteLevel(new(levelRecord), null);
        Close();
    }

    public void Deactivate()
    {
        Debug.LogError("No Deactivate function implemented!");
        Close();
    }

    public void Archive()
    {
        Debug.LogError("No Archive function implemented!");
        Close();
    }

    /// <summary>
    /// Counterpart to every Open* method: it restores interaction on the admin index window and
    /// hides the modal, which also stops Update from running.
    /// </summary>
    public void Close()
    {
        SingleWindow<AdminIndexController>.instance.GetComponent<CanvasGroup>().interactable = true;
        gameObject.SetActive(false);
    }





    void ToggleRejectOptions(bool enabled)
    {
        isReject = enabled;
        rejectGroup.SetActive(enabled);
    }

    /// <summary>
    /// Update reads this flag, so the group's visibility and the accept rule stay in step.
    /// </summary>
    void ToggleQuickmatchOptions(bool enabled)
    {
        isQuickmatch = enabled;
        quickmatchGroup.SetActive(enabled);
    }

    void SendEmail(string subject, string body)
    {
        bool sendWillSendEmail = sendEmail.isOn;
    }


    string approveForQuickmatchSubject = "";
    string approveForGeneralSubject = "";
    string addToQuickmatchSubject = "";
    string addToFeaturedSubject = "";
    string removeFromQuickmatchSubject = "";
    string removeFromFeaturedSubject = "";
    string requestChangesSubject = "";
    string rejectSubmissionSubject = "";
    string deleteSubmissionSubject = "";
    string deactivateSubmissionSubject = "";

    string approveForQuickmatchBody = "You've created a stellar DALDATEC! We liked it so much that we've approved it, and we will be hostingit in our Quickmatch Kiosk. The more popular your DALDATEC, the longer we'll keep it in the Quickmatch library. You canalso now access it by viewing the ALL section of the PLAY Kiosk in the commons.";
    string approveForGeneralBody = "We've played your DALDATEC and we've really enjoyed it! We've approved it, and you can access itby viewing the ALL section of the PLAY Kiosk in the commons.";
    string addToQuickmatchBody = "You've created a stellar DALDATEC! We liked it so much that we will be hostingit in our Quickmatch Kiosk. The more popular your DALDATEC, the longer we'll keep it in the Quickmatch library. You canalso still access it by viewing the ALL section of the PLAY Kiosk in the commons.";
    string addToFeaturedBody = "";
    string removeFromQuickmatchBody = "GENERIC TEXT FOR REMOVING FROM QUICKMATCH.";
    string removeFromFeaturedBody = "";
    string requestChangesBody = "You've made a great DALDATEC. We'll approve your creation once you make the following changes:\n1.\n2.\n3.\n\nOnce you've complete these changes, please resubmit.";
    string rejectSubmissionBody = "";
    string deleteSubmissionBody = "";
    string deactivateSubmissionBody = "";

    /// <summary>
    /// While the quickmatch group is shown, accept is enabled only if at least one visible, enabled
    /// toggle is on. For example, with only the "quickmatch" toggle shown, unticking it disables
    /// accept. Outside quickmatch mode, Update keeps the button interactable.
    /// </summary>
    private void Update()
    {
        if (isQuickmatch)
        {
            int count = 0;
            for (int i = 0; i < quickMatchOptions.Length; ++i)
            {
                if (quickMatchOptions[i].isActiveAndEnabled && quickMatchOptions[i].isOn)
                    count++;
            }
            // Example: a removal on a record with neither tag hides both toggles, so count stays 0
            // and accept stays disabled.
            acceptButton.interactable = count > 0;
        }
        else
        {
            acceptButton.interactable = true;
        }
    }

}
