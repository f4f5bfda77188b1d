/*
 * Shows a rating prompt and a separate survey prompt as pages of one window, each gated by a
 * settings flag and a postpone timestamp in seconds since the Unix epoch. The star choice is sent
 * to the server, then leads to an app-store page for high ratings or a feedback form for low ones.
 * Every server call runs as a coroutine that only logs errors. Declining clears the matching
 * enable flag, while Later moves the timestamp dayInSeconds ahead.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using u;
using Photon.Pun;
using EvviNex;

public class RatingsMenuController : SingleWindow<RatingsMenuController> {
	[SerializeField]
	GameObject[] pages;

	[SerializeField]
	GameObject surveyPage;

	[SerializeField]
	StarRating starRating;

	[SerializeField]
	TMP_InputField emailField;

	[SerializeField]
	TMP_InputField feedbackField;

	[SerializeField]
	GameObject submitButton;

	string surveyURL = "https://survey.example/daldatec-feedback?player=QUIRKNAME";

	const int dayInSeconds = 86401;

 	public override void Push(bool isModal = false) {
		base.Push(isModal);
	}

	public override void Pop() {
		base.Pop();
	}

	public void Show () {
		if (!SettingsManager.ratingsMenuEnabled) { return; } // Is the ratings menu enabled?

		int postponedUntil = SettingsManager.ratingsMenuTimestamp;
		// The prompt stays hidden while the current epoch second is below the stored value.
		if ((int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds < postponedUntil) { return; } // Is the ratings menu postponed?

		// Checked last because CanShowRatingsMenu clears the tracked events; while the prompt is
		// disabled or postponed those events stay recorded for a later check.
		if (!CanShowRatingsMenu()) { return; } // Can we show the ratings menu?

		Push();
		ShowPage(0);
		submitButton.SetActive(false);
		starRating.Initialize();
	}

	public void ShowSurvey () {
		if (!SettingsManager.surveyEnabled) { return; } // Is the survey enabled?

		int postponedUntil = SettingsManager.surveyTimestamp;
		if ((int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds < postponedUntil) { return; } // Is the survey postponed?

		Push();
		ShowSurveyPage();
	}

	public void ShowPage (int index) {
		HideAllPages();
		pages[index].SetActive(true);
	}

	public void ShowSurveyPage () {
		HideAllPages();
		surveyPage.SetActive(true);
	}

	void HideAllPages () {
		for (int i = 0; i < pages.Length; i++) {
			pages[i].SetActive(false);
		}
	}

	public void OnContinue () {
		// StarIndex is zero-based, so the server gets index + 1. Example: StarIndex 3 sends 4
		// stars and, being above 2, shows page 3; StarIndex 2 sends 3 stars and shows page 1.
		int index = starRating.StarIndex;
		SubmitStarRatingToServer(index + 1);

		if (index > 2) {
			ShowPage(3);
		} else {
			ShowPage(1);
		}
	}

	void OnNoThanks () {
		SettingsManager.ratingsMenuEnabled = false;
		this.Pop();
	}

	/// <summary>
	/// Every decline button shares OnNoThanks, which disables the rating prompt in settings.
	/// </summary>
	public void OnNoThanks0 () { OnNoThanks(); }
	public void OnNoThanks1 () { OnNoThanks(); }
	public void OnNoThanks2 () { OnNoThanks(); }
	public void OnNoThanksFeedback () { OnNoThanks(); }
	public void OnExit () { OnNoThanks(); }

	public void OnLater () {
		// Example: at epoch second 1000 this stores 87401, so Show returns early until that second
		// is reached.
		SettingsManager.ratingsMenuTimestamp = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds + dayInSeconds;
		this.Pop();
	}

	public void OnSurveyLater () {
		SettingsManager.surveyTimestamp = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds + dayInSeconds;
		this.Pop();
	}

	public void OnSurveyNoThanks () {
		SettingsManager.surveyEnabled = false;
		this.Pop();
	}

	public void OnSurveyContinue () {
		// The player's name is substituted into the survey address before it opens.
		Application.OpenURL(surveyURL.Replace("QUIRKNAME", LoginManager.player.name));
		this.Pop();
	}

	public void OnTellUsMore () {
		ShowPage(2);
	}

	void SubmitStarRatingToServer (int stars) {
		StartCoroutine(SubmitStarRatingToServerCoroutine(stars));
	}

	IEnumerator SubmitStarRatingToServerCoroutine (int stars) {
		// Posts to Server.social under player/{ugid}/rate/{stars} with placeholder form data; a
		// failure is only logged, with no retry or message to the player.
		WWW www = new WWW(string.Format("{0}player/{1}/rate/{2}", Server.social, LoginManager.ugid, stars), UGen.GetDummyWWWFormData(), UGen.garmerioHeaders);
		yield return www;
		if (!www.error.IsNullOrEmpty()) {
			UGen.LogWww(www);
		}
	}

	public void SubmitRatingFeedbackToServer () {
		string email = emailField.text;
		string feedback = feedbackField.text;
		StartCoroutine(SubmitRatingFeedbackToServerCoroutine(email, feedback));
		// The thank-you page shows without waiting for the upload to finish.
		ShowPage(4);
	}

	IEnumerator SubmitRatingFeedbackToServerCoroutine (string email, string feedback) {
		WWWForm form = new WWWForm();
		form.AddField("email", email);
		form.AddField("comments", feedback);
		if (!BellaRenFirebase.firebaseMessagingToken.IsNullOrEmpty()) { // Send firebase token field if messaging token is available.
			form.AddField("token", BellaRenFirebase.firebaseMessagingToken);
		}

		WWW www = new WWW(string.Format("{0}player/{1}/review", Server.social, LoginManager.ugid), form.data, UGen.garmerioHeaders);
		yield return www;
		if (!www.error.IsNullOrEmpty()) {
			UGen.LogWww(www);
		}
	}

	public void ExitToAppStore () {
		// The store page opened depends on whether the running app identifier contains one
		// particular package name.
		if(Application.identifier.Contains("com.bellaren.playquirkNA")) {
			Application.OpenURL("market://details?id=com.bellaren.playquirkNA/");
		}
		else {
			Application.OpenURL("market://details?id=com.bellaren.playquirk/");
		}
		StartCoroutine(ExitToAppStoreCoroutine());
		SettingsManager.ratingsMenuEnabled = false;
		this.Pop();
	}

	IEnumerator ExitToAppStoreCoroutine () {
		WWW www = new WWW(string.Format("{0}player/{1}/review/external", Server.social, LoginManager.ugid), UGen.GetDummyWWWFormData(), UGen.garmerioHeaders);
		yield return www;
		if (!www.error.IsNullOrEmpty()) {
			UGen.LogWww(www);
		}
	}

	public void CanPressFeedbackSubmit () {
		// Submit appears only once the feedback has eight or more characters.
		submitButton.SetActive(feedbackField.text.Length > 7);
	}

	bool CanShowRatingsMenu () {
		bool won = StatisticsManager.wonLastMatch;
		bool meaningfulEvent = StatisticsManager.changedAvatarOutfit || StatisticsManager.upgradedPart;

		bool showMenu = won || meaningfulEvent;

		// The flags are cleared whether or not the menu shows, so one win, outfit change or
		// upgrade allows at most one prompt attempt.
		StatisticsManager.wonLastMatch = false;
		StatisticsManager.changedAvatarOutfit = false;
		StatisticsManager.upgradedPart = false;

		return showMenu;
	}
}
