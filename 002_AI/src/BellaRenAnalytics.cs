/*
 * Routes analytics calls. The cohort helpers wrap their Firebase logging in a closure and pass it
 * to DoEvent, which runs it through SyncContext or, while Firebase is disabled, may hold it in
 * earlyEvents. Dispatch turns Trigger values into event names with ToString and hands them to
 * UGen.GALogEvent. Timed events use event times stored in UGen.
 */
using System.Collections;
using System.Collections.Generic;
using u;
using System;
using EvviNex;
using UnityEngine;
using Firebase;
using Firebase.Analytics;

public static class BellaRenAnalytics
{
	/// <summary>
	/// Actions held back by DoEvent; the enqueue locks on the queue itself.
	/// </summary>
	public static Queue<Action> earlyEvents = new Queue<Action>();
	
	/// <summary>
	/// Parameter key that SendTimedCohortEvent uses for the elapsed-time value.
	/// </summary>
	public const string parameterValue = "value";
	public const string parameterCharacter = "character";

	internal static HashSet<string> oneShotEvents = new HashSet<string>();

	/// <summary>
	/// Dispatch sends each member's name verbatim as the event name, so renaming a member changes
	/// the logged event.
	/// </summary>
	public enum Trigger
	{
		AuthStart,
		AuthStep0,
		AuthNoBellaRenAccount,
		AuthEnteredDisplayName,
		AuthFailedCancel,
		AuthFailed3,
		AuthFailedNameUsed,
		AuthFailedNameProfane,
		AuthFailedNameOther,
		ApplicationCloses,
		NetworkError,
		Crash,
		ShowLoginForm,
		LoginSuccess,
		LoginFailure,
		ShowRegistrationForm,
		RegistrationSuccess,
		RegistrationFailure,
		
		PlayerEntersCommons,
		PlayerEntersCommonsSession,
		PlayerExitsCommons,
		PlayerClicksAnotherPlayer,
		PlaysBowling,
		CatapultUse,
		CatapultMinigame,
		ThrowBlocks,
		HighFive,
		googlePlayInstalled,
		enterNameSeen,
		
		// MetaData
		SettingsEnterMenu,
		SettingsExitMenu,
		TutorialEnterMenu,
		TutorialExitMenu,
		QuickMatchExitMenu,
		QuickMatchPVP,
		QuickMatchPVE,
		
		// Arena Events
		BuildEnterMenu,
		PlayEnterMenu,
		PlayBuildExitMenu,
		PlayBuildRateArena,
		PlayBuildPageTransition,
		BuildEnter,
		BuildExit,
		map_saved,
		first_map_saved,
		BuildOpenWheel,
		BuildCloseWheel,
		BuildPreviewEnter,
		BuildPreviewExit,
		MatchStart,
		MatchStop,
		IdleEnter,
		IdleExit,
		map_submitted,
		first_map_submitted,
		first_part_upgraded,
		daldatecApprove,
		daldatecReject,
		
		steamFriend,
		vrLogin,
		
		// Tutorial
		Tut01_TutAvatarEntered,
		Tut02_TutAvatarExit,
		Tut04_TutLevelEntered,
		Tut05_PotatoPicked,
		Tut06_MazeEntranceRevealed,
		Tut07_MazeEntered,
		Tut_DeathByLava01,
		Tut08_OrchardEntered,
		Tut09_RocketPicked,
		Tut010_BaddieKill01,
		Tut011_BaddieKill02,
		Tut012_BaddieKill03,
		Tut013_BaddieKill04,
		Tut014_BaddieKill05,
		Tut015_TutorialExit,
		Tut016_ExitGeneric,
		Tut017_CommonsEnter,
		Tut018_ExitBackButton,
		rm_played,
		first_rm_played,
		multiplayer_played,
		
		Tut_DashPreMaze,
		Tut_JumpPreMaze,
		Tut_HammerPreMaze,
		Tut_DropPreMaze,
		Tut_DashInMaze,
		Tut_JumpInMaze,
		Tut_HammerInMaze,
		Tut_DropInMaze,
		Tut_DashInOrchard,
		Tut_JumpInOrchard,
		Tut_HammerInOrchard,
		Tut_DropInOrchard,
		Tut_TapsInDyes,
		Tut_TapsInTypes,
		Tut_TapsInFaces,
		Tut_TapsInHair,
		Tut_TapsInBeards,
		Tut_TapsInUppers,
		Tut_TapsInLowers,
		Tut_TapsInAccessories,
		Tut_TapsInShoes,
		Tut_TapsInHats,
		Tut_TapsInJewelry,
		Tut_TapsInBackpacks,
		Tut_TapsInHands,
		TapsInDyes,
		TapsInTypes,
		TapsInFaces,
		TapsInHair,
		TapsInBeards,
		TapsInUppers,
		TapsInLowers,
		TapsInAccessories,
		TapsInShoes,
		TapsInHats,
		TapsInJewelry,
		TapsInBackpacks,
		TapsInHands,
		AuthGoogleSuccess,
		AuthGoogleRegisterStage0,
	}

	/// <summary>
	/// When Firebase is disabled, the action is queued only while the dependency check has not
	/// finished; after that it is dropped without running.
	/// </summary>
	public static void DoEvent(Action a)
	{
		if (UGen.firebaseDisabled)
		{
			if (u.BellaRenFirebase.dependenciesChecked == false)
				lock(earlyEvents)
					earlyEvents.Enqueue(a);
			return;
		}
		
		// This means the reference to the analytics functions will always be on the main thread
		SyncContext.RunOnUnityThread(a);
	}

	/// <summary>
	/// Records this event's time, then logs a Delta parameter: the local day of year now minus the
	/// account's creation day of year, e.g. created on day 40 and sent on day 45 gives "5".
	/// LoginManager.user must be set when the action runs.
	/// </summary>
	public static void SendCohortEvent(string eventName, bool shareWithAppsFlyer = true)
	{
		DoEvent(() =>
		{
			UGen.SetEventTime(eventName, Time.realtimeSinceStartup);
			var createdAt = LoginManager.user.createdAt.ToLocalTime();
			var systemNow = DateTime.Now;
			var cohortDelta = systemNow.DayOfYear - createdAt.DayOfYear;
			
			FirebaseAnalytics.LogEvent(eventName, new Parameter("Delta", $"{cohortDelta}"));
		});
	}
	
	public static void SendTimedCohortEvent(string eventName, string timeKey, bool ignoreTime = false)
	{
		DoEvent(() =>
		{
			// Example: a stored start of 12.5 seconds and a current realtimeSinceStartup of 20
			// give 7.5; a negative stored start gives -1 unless ignoreTime is set, which keeps the
			// raw difference.
			var startTime = UGen.GetEventTime(timeKey);
			float timeDelta = Time.realtimeSinceStartup - startTime;
			if (startTime < 0 && !ignoreTime)
				timeDelta = -1;
			
			// Stores this event's own time so a later timed event can use eventName as its
			// timeKey.
			UGen.SetEventTime(eventName, Time.realtimeSinceStartup);
			var createdAt = LoginManager.user.createdAt.ToLocalTime();
			var systemNow = DateTime.Now;
			var cohortDelta = systemNow.DayOfYear - createdAt.DayOfYear;
			
			FirebaseAnalytics.LogEvent(eventName, new Parameter("Delta", $"{cohortDelta}"), new Parameter(BellaRenAnalytics.parameterValue, $"{timeDelta}"));
		});	
	}
	
	/// <summary>
	/// Logs nothing unless the current outpost type matches.
	/// </summary>
	public static void SendCohortEventByOutpostType(string eventName, OvermapOutpostType type)
	{
		if (NetworkManager.currentOutpostType == type)
		{
			BellaRenAnalytics.SendCohortEvent(eventName);
		}
	}

	/// <summary>
	/// True only when the onlyOnce bit is set, whatever other bits flags holds.
	/// </summary>
	internal static bool OnlyOnce(this AnalyticsEventFlags flags)
	{
		return (flags & AnalyticsEventFlags.onlyOnce) == AnalyticsEventFlags.onlyOnce;
	}
	
	internal static bool ShareWithAppsFlyer(this AnalyticsEventFlags flags)
	{
		return (flags & AnalyticsEventFlags.shareWithAppFlyer) == AnalyticsEventFlags.shareWithAppFlyer;
	}

	/// <summary>
	/// Every Dispatch overload passes AnalyticsEventFlags.None, so neither once-only nor AppsFlyer
	/// sharing is requested here.
	/// </summary>
	public static void Dispatch(this Trigger trigger, string parameter, string value)
	{
		UGen.GALogEvent(trigger.ToString(), parameter, value, AnalyticsEventFlags.None);
	}

	public static void Dispatch(this Trigger trigger, string value)
	{
		UGen.GALogEvent(trigger.ToString(), value, AnalyticsEventFlags.None);
	}

	public static void Dispatch(this Trigger trigger, long value)
	{
		UGen.GALogEvent(trigger.ToString(), value, AnalyticsEventFlags.None);
	}

	public static void Dispatch(this Trigger trigger)
	{
		UGen.GALogEvent(trigger.ToString(), AnalyticsEventFlags.None);
	}
}
