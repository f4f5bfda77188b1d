/*
 * Runs the display-name window shown at sign-up. It prefills the current name and avatar and lets
 * the player fetch a random name. On submit it trims the name and verifies it with the server
 * unless it equals the current name. It then posts the rename, updates the Photon nickname, and
 * moves on to the tutorial and the overmap. Lock disables the canvas group during each request,
 * and the server callbacks unlock it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using UnityEngine.UI;
using Photon.Pun;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public class GoogleAccountCreation : SingleWindow<GoogleAccountCreation> {
	public TMP_InputField DisplayNameInputField;

	[SerializeField]
	private CanvasGroup _canvasGroup;

	[SerializeField]
	private Image avatarImage;

	protected void Start() {
		UGen.GALogScreen("EnterName", UGen.ScreenOperation.transition);
		
		// Calls OnEnable explicitly in addition to Unity's own call.
		OnEnable();

		if (avatarImage) {
			// The avatar image stays as it was until the sprite arrives through the callback.
			AvatarPortraitCache.Get(LoginManager.character.avatar_url, (Sprite sprite) => {
				avatarImage.sprite  = sprite;
				avatarImage.enabled = true;
			});
		}
		
		DisplayNameInputField.text = LoginManager.player.name;
	}
	
	protected override void OnDisable() {
		base.OnDisable();
	}

	/// <summary>
	/// Escape/back is ignored while this window is open.
	/// </summary>
	public override void OnEscapeBack() {
	}
	
	public void UE_Submit() {
		Lock(true);
		displayName = DisplayNameInputField.text;
		TryPostName();
	}

	public void UE_GetRandomName() {
		Lock(true);
		GetRandomName();
	}

	void Lock(bool state) {
		_canvasGroup.interactable = !state;
	}
	
	void GetRandomName() {
		// Both the success and error paths unlock. On error the field keeps its current text.
		u.Server.Send<RandomUsernameResponse>("random/name",
			(RandomUsernameResponse data) => {
				Lock(false);
				DisplayNameInputField.text = data.name;
			},
			(ErrorMap errorMap) => {
				Lock(false);
			}, false);
	}

	/// <summary>
	/// Set by UE_Submit. TryPostName trims it in place before any check.
	/// </summary>
	private string displayName = "";

	public void TryPostName() {
		displayName = displayName.Trim();
		// Blank or whitespace-only names unlock the window and show a notification without
		// contacting the server.
		if (UGen.IsNullOrEmpty(displayName)) {
			Lock(false);
			SingleModalContent<DialogBox>.instance.OpenNotification("Please enter a name");
			return;
		}

		Lock(true);

		//Error fallthrough checks
		//Skip check if set name is the same as the name we are loading in with (fixing bug where FF name will always log as ineligible)
		if (displayName == LoginManager.player.name) {
			// A name equal to the current one goes straight to the rename, skipping server
			// verification.
			UGen.GALogEvent("ChoseStockName");
			StartCoroutine(SetPlayerName());
			return;
		}
		
		UGen.GALogEvent("ChoseCustomName");

		// Only a successful verification proceeds. A failure goes to the handler, which unlocks
		// the window.
		u.Server.PostVerifyUsername(displayName, (VerifyUsernameResponse data) => {
			StartCoroutine(SetPlayerName());
		}, HandleUsernameVerificationFail);
	}

	IEnumerator SetPlayerName() {
		BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.AuthEnteredDisplayName);

		WWWForm form = new WWWForm();
		form.AddField("dname", displayName);
		// The local name and Photon nickname change before the rename request completes.
		LoginManager.player.name = displayName;
		WWW www = new WWW($"{u.Server.player}player/{LoginManager.user.ugid}/rename", form.data, UGen.garmerioHeaders);
		PhotonNetwork.NickName   = displayName;
		if (UGen.IsNullOrEmpty(displayName)) {
			UGen.GALogEvent("InvalidSetPlayerName");
			PhotonNetwork.NickName = "SetMe";
		}
		
		SingleWindow<OptionsManager>.instance.DisplayUsername();

		yield return www;

		// A failed rename is logged and reported, but the flow continues: the user is still
		// activated and the window closed.
		if (!UGen.IsNullOrEmpty(www.error)) {
			UGen.LogWww(www);
			var fields = new Dictionary<string, string>();
			fields.Add("error", www.error);
			fields.Add("text",  www.text);
			RollbarNotifier.ErrorMsg("SetNameFailed", fields);
			UGen.GALogEvent("SetNameFailed");
		}

		LoginManager.user.SetActivated();

		UGen.GALogEvent("SetNameSuccess");
		if (LoginManager.IsD0) {
			UGen.GALogTimedEvent("D0SetNameSuccess", "D0ShowRegistrationForm", false);
		}

		// Order: close this window, start the tutorial, leave startup for the overmap, then
		// register the login.
		Pop();
		BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.Tut02_TutAvatarExit);
		PersistantSingletonMonobehaviour<NUXManager>.instance.Enter();
		PersistantSingletonMonobehaviour<NUXManager>.instance.DoTutDialogue();
		OvermapManager.IsStartup = false;
		SingleMonoBehaviour<GameStateManager>.instance.ExitToOvermap();
		SingleMonoBehaviourAuto<LoginManager>.instance.RegisterForceFactorLogin();
	}

	/// <summary>
	/// Each error code found under form "name" opens its own notification. "dname" is read only
	/// when "name" is absent. Errors without a "form" entry only unlock the window.
	/// </summary>
	void HandleUsernameVerificationFail(ErrorMap errors) {
		Lock(false);

		if (errors.ContainsKey("form")) {
			string[] formErrors;
			if (errors["form"].TryGetValue("name", out formErrors) || errors["form"].TryGetValue("dname", out formErrors)) {
				foreach (string fmerr in formErrors) {
					UGen.GALogEvent($"NameFail{fmerr}");
					if (fmerr == "USED") {
						SingleModalContent<DialogBox>.instance.OpenNotification("This display name is unavailable. Please choose another name.");
					} else if (fmerr == "PROFANE") {
						SingleModalContent<DialogBox>.instance.OpenNotification("This display name contains profane words. Please choose another name.");
					} else if (fmerr == "RESERVED") {
						SingleModalContent<DialogBox>.instance.OpenNotification("This display name contains reserved words. Please choose another name.");
					} else if (fmerr == "INVALID") {
						SingleModalContent<DialogBox>.instance.OpenNotification("This display name is too short or contains invalid characters.");
					} else {
						SingleModalContent<DialogBox>.instance.OpenNotification("This display name is invalid.");
					}
				}
			}
		}
	}
}
