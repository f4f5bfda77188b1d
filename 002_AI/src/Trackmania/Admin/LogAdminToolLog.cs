/*
 * One row in the log viewer. Populate fills it from a message, stack, type and time, and picks its
 * icon and background colour from the serialized per-type table. Update then rewrites an
 * elapsed-time label at most once per second. Clicking the row sends its stack to
 * LogAdminTool.ShowStack.
 */
namespace Trackmania.Admin
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class LogAdminToolLog : MonoBehaviour
	{
		[Serializable]
		private class IconByType
		{
			[SerializeField]
			internal LogType logType = default;
			[SerializeField]
			internal Sprite sprite = default;
			[SerializeField]
			internal Color color = default;
		}
		[Serializable]
		private class Components
		{
			[SerializeField]
			internal Text text = default;
			[SerializeField]
			internal Text timeText = default;
			[SerializeField]
			internal Image icon = default;
			[SerializeField]
			internal Graphic background = default;
		}
		internal class Data
		{
			internal string stack = default;
			internal LogType logType = default;
			internal DateTime timeLogged = default;
			internal float refreshTime = default;
			internal string message = default;
		}

		[SerializeField]
		private List<IconByType> _iconByType = default;
		[SerializeField]
		private Components _components = default;
		internal Data data = new Data();

		internal void Populate (string message, string callStack, LogType logType, DateTime dateTime)
		{
			data.message = message;
			_components.text.text = message;
			// An empty call stack falls back to the message, so clicking the row still shows some
			// text.
			data.stack = callStack != string.Empty ? callStack : message;
			data.logType = logType;
			_components.icon.sprite = GetSprite( logType );
			data.timeLogged = dateTime;
			// Zero makes the next Update rewrite the elapsed time straight away, which also covers
			// rows reused with new content.
			data.refreshTime = 0.0f;
		}
		private void Update ()
		{
			UpdateTimeSince();
		}
		private void UpdateTimeSince ()
		{
			if( Time.time < data.refreshTime )
				return;
			// Throttles the label to one rewrite per second of game time.
			data.refreshTime = Time.time + 1.0f;
			_components.timeText.text = TimeSinceRecursive( System.DateTime.Now - data.timeLogged );
		}
		private Sprite GetSprite (LogType logType)
		{
			// A type with no entry falls back to the first entry, so the table needs at least one
			// item.
			IconByType iconByType = _iconByType.Find( (l) => l.logType == logType );
			if( iconByType == null )
				iconByType = _iconByType[ 0 ];
			_components.background.color = iconByType.color;
			return iconByType.sprite;
		}

		public void UE_ShowStack ()
		{
			LogAdminTool.instance.ShowStack( data.stack );
		}
		/// <summary>
		/// Builds the label one unit per level and stops at level 2. For 5m 30s, level 0 gives "5m
		/// " and level 1 formats 30s as "30s ago", so the result is "5m 30s ago". Anything under a
		/// second, or any call at level 2, yields "0s ago". Two days or more show only the day
		/// count.
		/// </summary>
		private string TimeSinceRecursive (System.TimeSpan timeSpan, int level = 0)
		{
			string ts = "0s ago";
			if( level >= 2 )
				return ts;
			else if( timeSpan.Days > 1 )
				ts = string.Format( "{0}d ago", timeSpan.Days );
			else if( timeSpan.Days == 1 )
				ts = string.Format( "1d {0}", TimeSinceRecursive( new System.TimeSpan( timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds ), level + 1 ) );
			else if( timeSpan.Hours >= 1 )
				ts = string.Format( "{0}{1} {2}", timeSpan.Hours, "h", TimeSinceRecursive( new System.TimeSpan( 0, timeSpan.Minutes, timeSpan.Seconds ), level + 1 ) );
			else if( timeSpan.Minutes >= 1 )
				ts = string.Format( "{0}{1} {2}", timeSpan.Minutes, "m", TimeSinceRecursive( new System.TimeSpan( 0, 0, timeSpan.Seconds ), level + 1 ) );
			else if( timeSpan.Seconds >= 1 )
				ts = string.Format( "{0}{1} ago", timeSpan.Seconds, "s" );
			return ts;
		}
	}
}
