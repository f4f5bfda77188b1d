/*
 * Shows the remaining match time in a label and adds a pulse and a countdown sound during the
 * final seconds.
 */
using System;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

internal sealed class TimerHudController : SingleMonoBehaviour<TimerHudController>
{
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal TextMeshProUGUI timeLabel;
	}

	[Serializable]
	private class Data
	{
		[SerializeField]
		internal float altVerticalPosition;

		[SerializeField]
		internal float minimumTimeLeft = 1f;
	}

	[Serializable]
	private class Events
	{
		[SerializeField]
		internal UnityEvent onPulse;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Data _data;

	[SerializeField]
	private Events _events;

	internal void SetTimeLeft(float timeLeft)
	{
		UpdateTimeLeft(timeLeft);
	}

	internal void UpdateTimeLeft(float timeLeft)
	{
		int seconds = u.FloatN.FloorToInt(timeLeft - 0.5f);
		bool isFinalCountdown = timeLeft < 15f;
		// From 15 seconds upward the label reads minutes and zero-padded seconds, so 74 seconds
		// shows 1:14. Below 15 seconds it shows the bare seconds.
		string label = (isFinalCountdown ? seconds.ToString() : $"{seconds / 60}:{seconds % 60:D2}");
		if (seconds < _data.minimumTimeLeft)
		{
			label = "GAME OVER!";
		}
		_components.timeLabel.text = label;
		// The pulse and the sound fire on every call during the final countdown, so their rate
		// follows how often the caller updates the time.
		if (isFinalCountdown)
		{
			_events.onPulse.Invoke();
			MasterAudio.PlaySoundAndForget("Countdown");
		}
	}

	internal void SetAltPosition(bool value)
	{
		(base.transform as RectTransform).anchoredPosition = new Vector2(0f, value ? _data.altVerticalPosition : 0f);
	}
}
