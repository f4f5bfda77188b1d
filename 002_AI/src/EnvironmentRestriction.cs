using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the server environment label, version and player id, and lists recent errors that fade
/// after a few seconds.
/// </summary>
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

	/// <summary>
	/// Only errors and exceptions reach the on-screen log; warnings and plain logs are dropped
	/// here.
	/// </summary>
	private void LogMessage(string message, string stackTrace, LogType logType)
	{
		if (logType == LogType.Error || logType == LogType.Exception)
		{
			string text = ((logType == LogType.Error) ? "[ERROR]" : "[EXCEPTION]");
			LogError(text + " - " + message);
		}
	}

	private void OnEnable()
	{
		Application.logMessageReceived += LogMessage;
		// Deactivating here when the settings toggle is off still lets SetEnvironment run once for
		// this enable.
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
		if (!(SingleMonoBehaviour<Status>.instance == null) && LoginManager.player != null)
		{
			// Kept false, so the FPS suffix is never shown.
			bool flag = false;
			_components.detailsText.text = (flag ? $"{CurrentVersion.version} : {LoginManager.ugid} : {u.FloatN.RoundToInt(SingleMonoBehaviour<Status>.instance.lastFps)}FPS" : $"{CurrentVersion.version} : {LoginManager.ugid}");
		}
	}

	private void SetEnvironment()
	{
		// Only the suffixes "", "-qa", "-alpha" and "-stage" are matched; any other suffix, or a
		// matched one whose display flag is off, hides the label.
		bool flag = u.Server.serverSuffix == "" && _data.displayOnProduction;
		bool flag2 = u.Server.serverSuffix == "-qa" && _data.displayOnQA;
		bool flag3 = u.Server.serverSuffix == "-alpha" && _data.displayOnAlpha;
		bool flag4 = u.Server.serverSuffix == "-stage" && _data.displayOnStaging;
		string text = "UNDEFINED-ENVIRONMENT";
		if (flag)
		{
			text = "PRODUCTION";
		}
		else if (flag2)
		{
			text = "QA";
		}
		else if (flag3)
		{
			text = "ALPHA";
		}
		else if (flag4)
		{
			text = "STAGING";
		}
		else
		{
			// The label text is still written below even though the object is now hidden.
			base.gameObject.SetActive(value: false);
		}
		_components.platformText.text = _data.prefix + text;
	}

	private void UpdateErrorLog()
	{
		string text = string.Empty;
		// Keys are copied first because the loop writes to the dictionary while walking it.
		string[] array = new string[_data.errorLogDurationMap.Keys.Count];
		_data.errorLogDurationMap.Keys.CopyTo(array, 0);
		List<string> list = new List<string>();
		for (int i = 0; i < array.Length; i++)
		{
			string text2 = array[i];
			text = text + text2 + "\n";
			Data data = _data;
			// Every listed line loses this frame's delta; a line with 0.016s left is shown once
			// more, then removed.
			data.errorLogDurationMap[text2] -= Time.deltaTime;
			if (_data.errorLogDurationMap[array[i]] <= 0f)
			{
				list.Add(text2);
			}
		}
		// Removal waits until after the first loop so the key snapshot stays consistent.
		for (int j = 0; j < list.Count; j++)
		{
			string key = list[j];
			_data.errorLogDurationMap.Remove(key);
		}
		_components.errorLogText.text = text;
	}

	internal void LogError(string text)
	{
		// A repeated message is not duplicated; it just has its 10 second timer reset.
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
