/*
 * Shows a label naming the server environment, a line with the version and user, and an on-screen
 * list of recent errors. OnEnable subscribes to Unity's log callback and sets the label from the
 * server suffix. OnDisable unsubscribes. Update then refreshes the details and the error list
 * every frame. Errors reach the list through LogMessage or LogError, and each stays visible for 10
 * seconds. The list is keyed by message text, so repeats show once and restart their timer.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EnvironmentRestriction : SingleMonoBehaviour<EnvironmentRestriction>
{
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal TextMeshProUGUI platformText;

		[SerializeField]
		internal TextMeshProUGUI detailsText;

		[SerializeField]
		internal TextMeshProUGUI errorLogText;
	}

	[Serializable]
	private class Data
	{
		[SerializeField]
		internal bool displayOnProduction;

		[Space(15f)]
		[SerializeField]
		internal string prefix;

		[SerializeField]
		internal bool displayOnQA = true;

		[SerializeField]
		internal bool displayOnAlpha = true;

		[SerializeField]
		internal bool displayOnStaging = true;

		/// <summary>
		/// Maps message text to the seconds it has left on screen; UpdateErrorLog counts these down
		/// and drops entries at or below zero.
		/// </summary>
		internal Dictionary<string, float> errorLogDurationMap = new Dictionary<string, float>();
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Data _data;

	protected override void Awake()
	{
		base.Awake();
	}

	private void LogMessage(string message, string stackTrace, LogType logType)
	{
		if (logType == LogType.Error || logType == LogType.Exception)
		{
			// Warnings, asserts and plain logs are ignored; errors and exceptions get a severity
			// tag and their stack trace is discarded.
			string severity = logType == LogType.Error ? "[ERROR]" : "[EXCEPTION]";
			LogError(severity + " - " + message);
		}
	}

	private void OnEnable()
	{
		Application.logMessageReceived += LogMessage;
		// The object is hidden when the env-label setting is off; SetEnvironment still runs
		// afterwards.
		base.gameObject.SetActive(SettingsManager.toggleEnvLabel);
		SetEnvironment();
	}

	private void OnDisable()
	{
		Application.logMessageReceived -= LogMessage;
	}

	private void Update()
	{
		UpdateDetails();
		UpdateErrorLog();
	}

	internal void SetActive(bool value)
	{
		base.gameObject.SetActive(value);
	}

	private void UpdateDetails()
	{
		// Details are written only once a Status instance and a logged-in player exist; until then
		// the text keeps its previous value.
		if (!(SingleMonoBehaviour<Status>.instance == null) && LoginManager.player != null)
		{
			bool showFps = false;
			_components.detailsText.text = (showFps ? $"{CurrentVersion.version} : {LoginManager.ugid} : {u.FloatN.RoundToInt(SingleMonoBehaviour<Status>.instance.lastFps)}FPS" : $"{CurrentVersion.version} : {LoginManager.ugid}");
		}
	}

	private void SetEnvironment()
	{
		// At most one suffix can match. A known suffix whose display flag is off, or an unknown
		// suffix, falls to the else branch. That branch hides the object, though the label is
		// still set to prefix plus UNDEFINED-ENVIRONMENT.
		bool showProduction = u.Server.serverSuffix == "" && _data.displayOnProduction;
		bool showQA = u.Server.serverSuffix == "-qa" && _data.displayOnQA;
		bool showAlpha = u.Server.serverSuffix == "-alpha" && _data.displayOnAlpha;
		bool showStaging = u.Server.serverSuffix == "-stage" && _data.displayOnStaging;
		string environmentName = "UNDEFINED-ENVIRONMENT";
		if (showProduction)
		{
			environmentName = "PRODUCTION";
		}
		else if (showQA)
		{
			environmentName = "QA";
		}
		else if (showAlpha)
		{
			environmentName = "ALPHA";
		}
		else if (showStaging)
		{
			environmentName = "STAGING";
		}
		else
		{
			base.gameObject.SetActive(value: false);
		}
		_components.platformText.text = _data.prefix + environmentName;
	}

	private void UpdateErrorLog()
	{
		string log = string.Empty;
		// Keys are copied to an array and expired ones are gathered for a second pass, so the
		// dictionary is not altered while its key collection is being enumerated.
		string[] messages = new string[_data.errorLogDurationMap.Keys.Count];
		_data.errorLogDurationMap.Keys.CopyTo(messages, 0);
		List<string> expiredMessages = new List<string>();
		for (int i = 0; i < messages.Length; i++)
		{
			string message = messages[i];
			log = log + message + "\n";
			// Example: at 60 fps deltaTime is about 0.0167, so a 10-second entry lasts about 600
			// frames; it is still drawn on the frame it reaches zero, then removed.
			_data.errorLogDurationMap[message] -= Time.deltaTime;
			if (_data.errorLogDurationMap[message] <= 0f)
			{
				expiredMessages.Add(message);
			}
		}
		for (int j = 0; j < expiredMessages.Count; j++)
		{
			string key = expiredMessages[j];
			_data.errorLogDurationMap.Remove(key);
		}
		_components.errorLogText.text = log;
	}

	internal void LogError(string text)
	{
		// Logging the same text again resets its countdown to 10 seconds instead of adding a
		// duplicate line.
		if (_data.errorLogDurationMap.ContainsKey(text))
		{
			_data.errorLogDurationMap[text] = 10f;
		}
		else
		{
			_data.errorLogDurationMap.Add(text, 10f);
		}
	}
}
