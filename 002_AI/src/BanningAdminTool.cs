using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using u;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Admin tool for banning/suspending users.
/// </summary>
public class BanningAdminTool : MonoBehaviour
{
	/// <summary>
	/// The _components.
	/// </summary>
	[SerializeField]
	private Components _components;

	/// <summary>
	/// The _dynamics
	/// </summary>
	[SerializeField]
	private Dynamics _dynamics;

	/// <summary>
	/// The instance
	/// </summary>
	internal static BanningAdminTool instance;

	#region Serialized Fields

	/// <summary>
	/// Inspector-wired UI references for the moderation form; all are dereferenced without null
	/// checks, so every slot must be assigned.
	/// </summary>
	[Serializable]
	private class Components
	{
		#region Serialized Fields

		/// <summary>
		/// The ugid input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField ugidInput;

		/// <summary>
		/// The duration input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField durationInput;

		/// <summary>
		/// The duration object
		/// </summary>
		[SerializeField]
		internal GameObject durationObject;

		/// <summary>
		/// The reason input
		/// </summary>
		[SerializeField]
		internal TMP_InputField reasonInput;

		/// <summary>
		/// The reason object
		/// </summary>
		[SerializeField]
		internal GameObject reasonObject;

		/// <summary>
		/// The ban type text
		/// </summary>
		[SerializeField]
		internal TextMeshProUGUI banTypeText;

		/// <summary>
		/// The ban type drop down
		/// </summary>
		[SerializeField]
		internal GameObject banTypeDropDown;

		/// <summary>
		/// The success screen
		/// </summary>
		[SerializeField]
		internal GameObject successScreen;

		/// <summary>
		/// The send juice
		/// </summary>
		[SerializeField]
		internal GameObject sendJuice;

		/// <summary>
		/// The deselect ban type
		/// </summary>
		[SerializeField]
		internal GameObject deselectBanType;

		/// <summary>
		/// The users in instance text
		/// </summary>
		[SerializeField]
		internal TextMeshProUGUI usersInInstance;

		#endregion Serialized Fields
	}

	/// <summary>
	/// Localized labels plus runtime state; actionType starts at ban, the enum's first member,
	/// until a switch method changes it.
	/// </summary>
	[Serializable]
	private class Dynamics
	{
		#region Serialized Fields

		/// <summary>
		/// The ban text
		/// </summary>
		[SerializeField]
		internal string banText;

		/// <summary>
		/// The unban text
		/// </summary>
		[SerializeField]
		internal string unbanText;

		/// <summary>
		/// The kick text
		/// </summary>
		[SerializeField]
		internal string kickText;

		/// <summary>
		/// The warn text
		/// </summary>
		[SerializeField]
		internal string warnText;

		/// <summary>
		/// The suspend text
		/// </summary>
		[SerializeField]
		internal string suspendText;

		/// <summary>
		/// The action type.
		/// </summary>
		internal ActionType actionType;

		/// <summary>
		/// The applying
		/// </summary>
		internal bool applying;

		#endregion Serialized Fields

		/// <summary>
		/// The action type.
		/// </summary>
		internal enum ActionType
		{
			/// <summary>
			/// The ban
			/// </summary>
			ban,

			/// <summary>
			/// The unban
			/// </summary>
			unban,

			/// <summary>
			/// The suspend
			/// </summary>
			suspend,

			/// <summary>
			/// The kick
			/// </summary>
			kick,

			/// <summary>
			/// The warn
			/// </summary>
			warn
		}
	}

    #endregion Serialized Fields


    #region Unity Lifecycle Methods

    private void OnEnable()
    {
        // Closes the ban-type picker each time the panel opens, so it never reappears already
        // expanded.
        UE_DeselectBanType();
    }

    #endregion Unity Lifecycle Methods

    #region Public Utility Methods
    /// <summary>
	/// Shows the window
	/// </summary>
	/// <param name="ugid"></param>
	internal void Show(int ugid)
	{
		// Pushes the admin window before selecting the tab, so the tab switch acts on the open
		// window.
		SingleWindow<AdminTool>.instance.Push();

		SingleWindow<AdminTool>.instance.UE_SelectTab("banning");

		// Prefills the target from the caller; the admin still picks the action and presses apply.
		_components.ugidInput.text = ugid.ToString();
	}

    /// <summary>
    /// Initializes the instance.
    /// </summary>
    internal void Initialize()
    {
        instance = this;
    }

    /// <summary>
    /// Refreshes the list of names in the instance.
    /// </summary>
    public void UE_RefreshNames()
    {
        GetAllPlayersInInstance();
    }

    /// <summary>
    /// Applies this instance.
    /// </summary>
    public void UE_Apply()
	{
		// Warn skips the picker check, the field validation and the applying guard, and goes
		// straight to the social server.
		if (_dynamics.actionType == Dynamics.ActionType.warn)
		{
			Warn();
			return;
		}

		// While the picker is open, pressing apply only closes it and submits nothing.
		if (_components.banTypeDropDown.activeSelf)
		{
			UE_DeselectBanType();
		}
		else
		{
			// Basic checks
			if (UGen.IsNullOrEmpty(_components.ugidInput.text))
			{
				SingleModalContent<DialogBox>.instance.Open("The UGID field was left empty", () => { }, "LUL!");
				return;
			}

			// A reason is required only for ban; kick and suspend may go out with an empty note.
			if (UGen.IsNullOrEmpty(_components.reasonInput.text) && _dynamics.actionType == Dynamics.ActionType.ban)
			{
				SingleModalContent<DialogBox>.instance.Open("The reason field was left empty", () => { }, "WOOT!");
				return;
			}

			// Duration is required only for suspend, the one action that sends an end time.
			if (UGen.IsNullOrEmpty(_components.durationInput.text) && _dynamics.actionType == Dynamics.ActionType.suspend)
			{
				SingleModalContent<DialogBox>.instance.Open("The duration field was left empty", () => { }, "ERMERGERD!");
				return;
			}

			SubmitToServer();
		}
	}

	/// <summary>
	/// Switches the type of the ban.
	/// </summary>
	public void UE_SwitchBanType()
	{
		// Both objects are toggled separately, so they stay in step only if they begin in the same
		// state.
		_components.banTypeDropDown.SetActive(!_components.banTypeDropDown.activeSelf);
		_components.deselectBanType.SetActive(!_components.deselectBanType.activeSelf);
	}

	/// <summary>
	/// Deselects the ban type.
	/// </summary>
	public void UE_DeselectBanType()
	{
		_components.banTypeDropDown.SetActive(false);
		_components.deselectBanType.SetActive(false);
	}

	/// <summary>
	/// Switches the type of the ban type to ban.
	/// </summary>
	public void UE_SwitchBanTypeToBan()
	{
		_dynamics.actionType = Dynamics.ActionType.ban;
		_components.banTypeText.text = _dynamics.banText;
		// Each switch method sets both optional fields, so the form always matches the chosen
		// action.
		_components.durationObject.SetActive(false);
		_components.reasonObject.SetActive(true);

		UE_DeselectBanType();
	}

	/// <summary>
	/// Switches the type of the ban type to unban.
	/// </summary>
	public void UE_SwitchBanTypeToUnban()
	{
		_dynamics.actionType = Dynamics.ActionType.unban;
		_components.banTypeText.text = _dynamics.unbanText;
		_components.durationObject.SetActive(false);
		_components.reasonObject.SetActive(false);

		UE_DeselectBanType();
	}

	/// <summary>
	/// Switches the type of the ban type to suspend.
	/// </summary>
	public void UE_SwitchBanTypeToSuspend()
	{
		_dynamics.actionType = Dynamics.ActionType.suspend;
		_components.banTypeText.text = _dynamics.suspendText;
		_components.durationObject.SetActive(true);
		_components.reasonObject.SetActive(true);

		UE_DeselectBanType();
	}

	/// <summary>
	/// Switches the type of the ban type to kick.
	/// </summary>
	public void UE_SwitchBanTypeToKick()
	{
		_dynamics.actionType = Dynamics.ActionType.kick;
		_components.banTypeText.text = _dynamics.kickText;
		_components.durationObject.SetActive(false);
		_components.reasonObject.SetActive(true);

		UE_DeselectBanType();
	}

	/// <summary>
	/// Switches the type of the ban type to warning.
	/// </summary>
	public void UE_SwitchBanTypeToWarn()
	{
		_dynamics.actionType = Dynamics.ActionType.warn;
		_components.banTypeText.text = _dynamics.warnText;
		// Warn leaves the duration field as the previous action set it.
		_components.reasonObject.SetActive(true);

		UE_DeselectBanType();
	}

	#endregion Public Utility Methods

	#region Server Methods

	/// <summary>
	/// Submits to server.
	/// </summary>
	private void SubmitToServer()
	{
		// Blocks double submission until ConfirmDelayed clears the flag 2.5 seconds later.
		if (_dynamics.applying)
		{
			return;
		}

		_dynamics.applying = true;

		_components.sendJuice.SetActive(true);

		// Kick goes over the social server instead of the HTTP endpoint, and still shows the
		// success screen after the delay.
		if (_dynamics.actionType == Dynamics.ActionType.kick)
		{
			Kick();
			StartCoroutine(ConfirmDelayed());
			return;
		}

		WWWForm parameters = new WWWForm();

		// Action field (unban,warn,mute,kick,behavior,event,content)
		parameters.AddField("action", "play");

		// Allow/Deny field 
		parameters.AddField("allowed", (_dynamics.actionType != Dynamics.ActionType.ban && _dynamics.actionType != Dynamics.ActionType.suspend).ToString().ToLower());

		// Mannerism (cheating,griefing,spamming,harrasing,threats,behaviour)
		parameters.AddField("reason", "behavior");

		// If this is a restriction log the end time
		if (_dynamics.actionType == Dynamics.ActionType.suspend)
		{
			var dateTimeNow = DateTime.Now;
			dateTimeNow = dateTimeNow.AddDays(double.Parse(_components.durationInput.text));
			// Local time with offset, e.g. "2.5" days from noon gives noon plus 60 hours;
			// double.Parse uses the current culture, so the decimal separator depends on the
			// machine.
			string endDate = dateTimeNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			parameters.AddField("end", endDate);
		}

		// Note field (description of what actually happened)
		parameters.AddField("note", _components.reasonInput.text);

		string ugid = _components.ugidInput.text;
		// The reply data is unused; success is assumed when the callback runs.
		Server.Send<UpdateUserRestrictionResponse>("player/" + ugid + "/action/update", parameters, data =>
		{
			// The success screen appears on a timer, not once the kick below has been sent.
			StartCoroutine(ConfirmDelayed());

			// Kick the user from the instance
			if (_dynamics.actionType == Dynamics.ActionType.ban || _dynamics.actionType == Dynamics.ActionType.suspend)
			{
				// Ban and suspend also remove the player from the running session, with an empty
				// message.
				SocialServer.Kick(int.Parse(ugid), "");
			}
		});
	}

	/// <summary>
	/// Confirms the delayed.
	/// </summary>
	/// <returns></returns>
	private IEnumerator ConfirmDelayed()
	{
		// The spinner stays for a fixed 2.5 seconds whatever the server's response time.
		yield return new WaitForSeconds(2.5f);

		_dynamics.applying = false;

		_components.sendJuice.SetActive(false);
		_components.successScreen.SetActive(true);
	}

	/// <summary>
	/// Kick callback.
	/// </summary>
	private void Kick()
	{
		// Kick and warn silently do nothing for non-admins, though the kick path still shows
		// success.
		if (LoginManager.isAdmin)
		{
			SocialServer.Kick(int.Parse(_components.ugidInput.text), _components.reasonInput.text);
		}
	}

	/// <summary>
	/// Warn callback.
	/// </summary>
	private void Warn()
	{
		if (LoginManager.isAdmin)
		{
			SocialServer.Warn(int.Parse(_components.ugidInput.text), _components.reasonInput.text);
		}
	}

	#endregion Server Methods

	#region Utility Methods

	/// <summary>
	/// Gets all in player in instance.
	/// </summary>
	private void GetAllPlayersInInstance()
	{
		// Keyed by ugid, so a ugid present both as a chat proxy and as a player character is
		// listed once.
		Dictionary<int, string> nameDictionary = new Dictionary<int, string>();

		foreach (AvatarProxy avatarProxy in u.BellaRenChat.proxies)
		{
			nameDictionary.Add(avatarProxy.ugid, avatarProxy.info.name);
		}

		foreach (PlayerCharacter playerCharacter in PlayerCharacter.allPlayers)
		{
			int ugid = playerCharacter.GetUgid();

			// Excludes the local admin from the character list; chat proxies are not filtered this
			// way.
			if (ugid != LoginManager.user.ugid)
			{
				nameDictionary[ugid] = playerCharacter.GetName();
			}
		}

		string namesList = string.Empty;

		foreach (KeyValuePair<int, string> keyValuePair in nameDictionary)
		{
			// One line per player as "name(ugid)", each prefixed by a newline.
			namesList = namesList + $"\n{keyValuePair.Value}({keyValuePair.Key})";
		}

		_components.usersInInstance.text = namesList;
	}

	#endregion Utility Methods
}
