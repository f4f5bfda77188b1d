/*
 * Full-screen modal for account infractions: a suspension or ban from HandleResponse, a kick, or a
 * warning. Each entry point sets the title, the text with its reason and duration placeholders
 * replaced, and which buttons show, then calls Show. Show activates the object and its container
 * and turns off the overmap's screen-space view. Only a warning offers Continue; UE_Continue
 * starts a countdown that Update advances, and the container is hidden when the countdown reaches
 * zero.
 */
namespace Trackmania
{
	using System;
	using TMPro;
	using UnityEngine;

	public class InfractionMananger : SingleMonoBehaviour<InfractionMananger>
	{
		[Serializable]
		private class Components
		{
			[SerializeField]
			internal GameObject linkButton = default;
			[SerializeField]
			internal GameObject exitDaldatecButton = default;
			[SerializeField]
			internal GameObject countdownContainer = default;
			[SerializeField]
			internal TextMeshProUGUI countDownText = default;
			[SerializeField]
			internal GameObject continueButton = default;
			[SerializeField]
			internal TextMeshProUGUI titleText = default;
			[SerializeField]
			internal TextMeshProUGUI infractionText = default;
			[SerializeField]
			internal GameObject container = default;
		}

		[Serializable]
		private class Dynamics
		{
			[SerializeField]
			internal string supportUrl = default;
			/// <summary>
			/// Placeholder inside the message templates that is replaced with the reason. The
			/// duration placeholder below is filled only for suspensions.
			/// </summary>
			[SerializeField]
			internal string infractionReasonInsert = default;
			[SerializeField]
			internal string infractionDurationInsert = default;
			[SerializeField, Multiline(4, order = 1)]
			internal string bannedText = default;
			[SerializeField, Multiline(4, order = 1)]
			internal string suspendedText = default;
			[SerializeField, Multiline(4, order = 1)]
			internal string kickedText = default;
			[SerializeField, Multiline(4, order = 1)]
			internal string warnedText = default;
			internal bool countingDown = default;
			/// <summary>
			/// Counts down in seconds from coundownDuration while countingDown is set.
			/// </summary>
			internal float countdownRemainder = default;
			[SerializeField]
			internal float coundownDuration = default;
			internal Action countdownCompletionAction = default;
		}

		[SerializeField]
		private Components _components = default;
		[SerializeField]
		private Dynamics _dynamics = default;

		public void UE_ClickSupportURL ()
		{
			Application.OpenURL( _dynamics.supportUrl );
		}
		public void UE_Continue ()
		{
			StartCountdown( () => _components.container.SetActive( false ) );
		}
		public void UE_Quit ()
		{
			StatisticsManager.Quit();
		}

		protected override void Awake ()
		{
			base.Awake();
			// The modal stays hidden until an entry point calls Show.
			_components.container.gameObject.SetActive( false );
		}
		private void OnEnable ()
		{
			_components.countdownContainer.gameObject.SetActive( false );
		}
		private void Update ()
		{
			UpdateCountdown();
		}

		private void Show ()
		{
			SetPlatformDependantComponents();
			if( OvermapManager.IsOverMapVisible && OvermapManager.IsScreenSpaceEnabled )
				OvermapManager.instance.EnableScreenSpaceView( false );
			gameObject.SetActive( true );
			_components.container.SetActive( true );
		}
		/// <summary>
		/// Receives and handles <see cref="PlayerRestrictionsResponse"/>.
		/// </summary>
		internal void HandleResponse (PlayerRestrictionsResponse playerRestrictions)
		{
			// A null response or a null reason list shows nothing.
			if( playerRestrictions == null || playerRestrictions.reasons == null )
				return;
			foreach( PlayerRestrictionsResponse.Reasons reason in playerRestrictions.reasons )
			{
				// The first reason that restricts play for the logged-in user shows the suspension
				// and ends the scan. Reasons for the same user with any other action are passed
				// over.
				if( reason.action == "play" && reason.ugid == LoginManager.ugid )
				{
					Suspension( reason );
					return;
				}
				else
				{
					if( reason.ugid != LoginManager.ugid )
					{
						// A reason for another user is logged and reported with both ids and the
						// start of the Authorization header, and the scan continues.
						string session = UGen.garmerioHeaders[ "Authorization" ].Substring( 0, 15 );
						string message = "Infraction ugid mismatch <reason id: " + reason.id + "> (my ugid: " + LoginManager.ugid + ", reason ugid: " + reason.ugid + ", session: " + session + ")";
						Debug.LogError( message );
						RollbarNotifier.ErrorMsg( message );
					}
				}
			}
		}
		private void SetPlatformDependantComponents ()
		{
		}
		private void Suspension (PlayerRestrictionsResponse.Reasons reason)
		{
			// The link button is hidden here but shown again below, so suspensions always offer
			// it.
			_components.linkButton.SetActive( false );
			_components.continueButton.gameObject.SetActive( false );
			_components.countdownContainer.gameObject.SetActive( false );
			_components.titleText.text = "ATTENTION";
			// A null or empty end date means no end, so the ban text is used and no duration is
			// filled in.
			bool banned = reason.ended_at == string.Empty || reason.ended_at == null;
			string infractionMessage = banned ? _dynamics.bannedText : _dynamics.suspendedText;
			infractionMessage = infractionMessage.Replace( _dynamics.infractionReasonInsert, reason.note );
			if( !banned )
			{
				// Remaining time runs from now to the parsed end date and is written in whole days
				// and hours. With 2 days 5 hours 40 minutes left it reads "2 Days 5 Hours", with 5
				// hours left "5 Hours", and under an hour it puts an empty string in place of the
				// placeholder.
				TimeSpan ts = DateTime.Parse( reason.ended_at ) - System.DateTime.Now;
				string durationString = string.Empty;
				if( ts.Days > 0 )
					durationString = ts.Days + " Days";
				if( ts.Hours > 0 )
					durationString += (ts.Days > 0 ? " " : string.Empty) + ts.Hours + " Hours";
				infractionMessage = infractionMessage.Replace( _dynamics.infractionDurationInsert, durationString );
			}
			_components.linkButton.SetActive( true );
			_components.exitDaldatecButton.SetActive( false );
			_components.infractionText.text = infractionMessage;
			Show();
		}
		internal void Kicked (string reason)
		{
			_components.titleText.text = "YOU HAVE BEEN KICKED";
			if( reason == string.Empty )
				MarketplaceController.instance.RefreshAfterClaim();
			_components.linkButton.SetActive( false );
			// A kick offers only the exit button, with no link, continue or countdown.
			_components.exitDaldatecButton.SetActive( true );
			_components.continueButton.gameObject.SetActive( false );
			_components.countdownContainer.gameObject.SetActive( false );
			string message = _dynamics.kickedText;
			message = message.Replace( _dynamics.infractionReasonInsert, reason );
			_components.infractionText.text = message;
			Show();
		}
		public void Warned (string reason)
		{
			_components.titleText.text = "THIS IS A WARNING";
			_components.linkButton.SetActive( true );
			_components.exitDaldatecButton.SetActive( false );
			// A warning is the only case that shows Continue, which leads to UE_Continue.
			_components.continueButton.gameObject.SetActive( true );
			string message = _dynamics.warnedText;
			message = message.Replace( _dynamics.infractionReasonInsert, reason );
			_components.infractionText.text = message;
			Show();
		}

		private void StartCountdown (Action completionAction)
		{
			_components.continueButton.gameObject.SetActive( false );
			_components.countdownContainer.gameObject.SetActive( true );
			// Resetting the remainder makes every countdown start from the full duration.
			_dynamics.countdownRemainder = _dynamics.coundownDuration;
			_dynamics.countdownCompletionAction = completionAction;
			_dynamics.countingDown = true;
		}
		private void UpdateCountdown ()
		{
			if( !_dynamics.countingDown )
				return;
			// The label is written from the remainder before this frame's Time.deltaTime is
			// subtracted.
			_components.countDownText.text = "CONTINUE IN " + u.FloatN.RoundToInt( _dynamics.countdownRemainder ) + "...";
			_dynamics.countdownRemainder -= Time.deltaTime;
			// Once the remainder reaches zero or below, countingDown turns false, so the
			// completion action runs once per countdown and later frames return early.
			_dynamics.countingDown = _dynamics.countdownRemainder > 0.0f;
			if( !_dynamics.countingDown )
			{
				_dynamics.countdownRemainder = 0.0f;
				_dynamics.countdownCompletionAction();
			}
		}
	}
}
