namespace Trackmania.Admin
{
	using System.Collections.Generic;
	using TMPro;
	using EvviNex;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Admin tab that mirrors Unity log messages into a list capped at MAX_LOGS rows, with type
	/// filters, a search and per-type counts.
	/// </summary>
	public class LogAdminTool : MonoBehaviour
	{
		[SerializeField]
		private Components _components = default;
		[SerializeField]
		private Prefabs _prefabs = default;

		[System.Serializable]
		private class Components
		{
			[SerializeField]
			internal GameObject togglePushOnError = default;
			[SerializeField]
			internal GameObject loggingEnabledToggle = default;
			[SerializeField]
			internal RectTransform logContainer = default;
			[SerializeField]
			internal TextMeshProUGUI stackText = default;
			[SerializeField]
			internal ScrollRect stackScrollRect = default;
			[SerializeField]
			internal RectTransform showLogObject = default;
			[SerializeField]
			internal TextMeshProUGUI logCountText = default;
			[SerializeField]
			internal RectTransform showErrorObject = default;
			[SerializeField]
			internal TextMeshProUGUI errorCountText = default;
			[SerializeField]
			internal RectTransform showWarningObject = default;
			[SerializeField]
			internal TextMeshProUGUI warningCountText = default;
			[SerializeField]
			internal GameObject copiedScreen = default;
			internal List<LogAdminToolLog> logAdminToolLogs = new List<LogAdminToolLog>();
		}
		[System.Serializable]
		private class Prefabs
		{
			[SerializeField]
			internal LogAdminToolLog log = default;
		}
		private class LogData
		{
			internal string message;
			internal string stackTrace;
			internal LogType logType;
			internal System.DateTime dateTime;
			internal bool hasBeenSeen;

			public LogData (string message, string stackTrace, LogType logType, bool hasBeenSeen)
			{
				this.message = message;
				this.stackTrace = stackTrace;
				this.logType = logType;
				dateTime = System.DateTime.Now;
				this.hasBeenSeen = hasBeenSeen;
			}
		}
		private class Data
		{
			internal bool showWarnings = default;
			internal bool pushOnError = default;
			internal bool initialized = default;
			internal bool showLogs = true;
			internal bool showErrors = true;
		}

		private const int MAX_LOGS = 30;
		private List<LogData> _logData = new List<LogData>();
		private Data _data = new Data();
		private string _searchString = "";

		public static LogAdminTool instance { get { return AdminTool.instance._logAdminTool; } }

		private void OnEnable ()
		{
			RefreshLogCount();
		}
		protected void OnDestroy ()
		{
			Application.logMessageReceived -= this.LogMessage;
		}

		internal void Initialize ()
		{
			bool enabled = SettingsManager.showAdminToolLog;
			_components.loggingEnabledToggle.SetActive( enabled );
			if( !enabled || _data.initialized )
				return;
			_data.initialized = true;
			Application.logMessageReceived += LogMessage;
			Application.quitting += Quitting;
			_components.stackText.text = "Click a log to display its stack trace...";
			if( !Application.isEditor )
			{
				// Outside the editor, stack traces are cut down to script frames for every log
				// type.
				Application.SetStackTraceLogType( LogType.Error, StackTraceLogType.ScriptOnly );
				Application.SetStackTraceLogType( LogType.Assert, StackTraceLogType.ScriptOnly );
				Application.SetStackTraceLogType( LogType.Exception, StackTraceLogType.ScriptOnly );
				Application.SetStackTraceLogType( LogType.Log, StackTraceLogType.ScriptOnly );
				Application.SetStackTraceLogType( LogType.Warning, StackTraceLogType.ScriptOnly );
			}
			AdminTool.RegisterProspectStartupAction( StartupAdminAction.pushLogOnError, UE_TogglePushOnError );
		}

		private void Quitting ()
		{
			Application.logMessageReceived -= LogMessage;
			Application.quitting -= Quitting;
		}
		private void LogMessage (string message, string stackTrace, LogType logType)
		{
#pragma warning disable CS0642
			// A null message is ignored.
			if( message == null )
				;
#pragma warning restore CS0642
			else
			{
				// Messages raised from this tool's own code are skipped, so the tool never logs
				// itself in a loop.
				if( stackTrace.Contains( "LogAdminTool" ) || stackTrace.Contains( "LogAdminToolLog" ) )
					return;
				// Every message is stored as raw data, marked seen when the viewer was already on.
				_logData.Add( new LogData( message, stackTrace, logType, SettingsManager.showAdminToolLog ) );
				// Asserts and exceptions are shown and counted as errors, and trigger
				// push-on-error too.
				if( logType == LogType.Assert || logType == LogType.Exception )
					logType = LogType.Error;
				if( _data.pushOnError && logType == LogType.Error )
				{
					AdminTool.instance.Push( false );
					AdminTool.instance.ShowTab( gameObject );
				}
				// While the viewer is off, the row is made when the stored data is replayed.
				if( !SettingsManager.showAdminToolLog )
					return;
				LogAdminToolLog lAdminToolLog = CreateMessage();
				lAdminToolLog.Populate( message, stackTrace, logType, System.DateTime.Now );
				SetLogVisibility( lAdminToolLog );
			}
		}
		private void LogMessage (LogData logData)
		{
			if( logData.stackTrace.Contains( "LogAdminTool" ) || logData.stackTrace.Contains( "LogAdminToolLog" ) )
				return;
			if( logData.logType == LogType.Assert || logData.logType == LogType.Exception )
				logData.logType = LogType.Error;
			LogAdminToolLog log = CreateMessage();
			log.Populate( logData.message, logData.stackTrace, logData.logType, logData.dateTime );
			SetLogVisibility( log );
		}
		private LogAdminToolLog CreateMessage ()
		{
			if( _components == null || _components.logContainer == null )
				return null;
			// At the cap, the last row is reused and moved to the top rather than a new one being
			// created, so the list holds at most MAX_LOGS rows.
			if( _components.logContainer.childCount > MAX_LOGS - 1 )
			{
				Transform t = _components.logContainer.GetChild( MAX_LOGS - 1 );
				t.SetAsFirstSibling();
				// A reused row is reactivated here; its filter state is reapplied by the caller
				// after Populate.
				t.gameObject.SetActive( true );
				RefreshLogCount();
				return t.GetComponent<LogAdminToolLog>();
			}
			GameObject logGO = Instantiate( _prefabs.log.gameObject, _components.logContainer, false );
			LogAdminToolLog log = logGO.GetComponent<LogAdminToolLog>();
			_components.logAdminToolLogs.Add( log );
			logGO.transform.SetAsFirstSibling();
			if( gameObject.activeSelf )
				RefreshLogCount();
			RefreshLogVisibility();
			return log;
		}
		private void RefreshLogCount ()
		{
			int errors = 0;
			int warnings = 0;
			int logs = 0;
			// Rows without a LogAdminToolLog are skipped.
			foreach( Transform child in _components.logContainer )
			{
				LogAdminToolLog logAdminToolLog = child.GetComponent<LogAdminToolLog>();
				if( logAdminToolLog == null )
					continue;
				// The local variable names do not match what they count, but the writes below
				// still put each total in its own label: errors to the error label, Log entries to
				// the log label and Warning entries to the warning label.
				if( logAdminToolLog.data.logType == LogType.Error )
					errors++;
				if( logAdminToolLog.data.logType == LogType.Log )
					warnings++;
				if( logAdminToolLog.data.logType == LogType.Warning )
					logs++;
			}
			_components.errorCountText.text = errors.ToString();
			_components.logCountText.text = warnings.ToString();
			_components.warningCountText.text = logs.ToString();
		}
		private void RefreshLogVisibility ()
		{
			foreach( LogAdminToolLog log in _components.logAdminToolLogs )
				if( log.data.message != null && (_searchString == string.Empty || log.data.message.ToUpper().Contains( _searchString.ToUpper() )) )
					SetLogVisibility( log );
				else
					log.gameObject.SetActive( false );
		}
		private void SetLogVisibility (LogAdminToolLog logAdminToolLog)
		{
			// The branches assume only Log, Error and Warning types reach a row, after Assert and
			// Exception have been turned into Error.
			if( logAdminToolLog.data.logType == LogType.Log )
				logAdminToolLog.gameObject.SetActive( _data.showLogs );
			if( logAdminToolLog.data.logType == LogType.Error )
				logAdminToolLog.gameObject.SetActive( _data.showErrors );
			if( logAdminToolLog.data.logType == LogType.Warning )
				logAdminToolLog.gameObject.SetActive( _data.showWarnings );
		}
		internal void ShowStack (string stack)
		{
			_components.stackText.text = stack;
			_components.stackScrollRect.verticalNormalizedPosition = 1.0f;
		}

		public void UE_SearchString (string value)
		{
			_searchString = value;
			RefreshLogVisibility();
		}
		public void UE_ToggleShowLogs ()
		{
			_data.showLogs = !_data.showLogs;
			RefreshLogVisibility();
			_components.showLogObject.gameObject.SetActive( _data.showLogs );
		}
		public void UE_ToggleShowErrors ()
		{
			_data.showErrors = !_data.showErrors;
			RefreshLogVisibility();
			_components.showErrorObject.gameObject.SetActive( _data.showErrors );
		}
		public void UE_ToggleShowWarnings ()
		{
			_data.showWarnings = !_data.showWarnings;
			RefreshLogVisibility();
			_components.showWarningObject.gameObject.SetActive( _data.showWarnings );
		}
		public void UE_ToggleActive ()
		{
			SettingsManager.showAdminToolLog = !SettingsManager.showAdminToolLog;
			_components.loggingEnabledToggle.SetActive( SettingsManager.showAdminToolLog );
			if( SettingsManager.showAdminToolLog )
			{
				// Replays at most the newest MAX_LOGS stored messages, newest first, and stops at
				// the first one already seen, since older ones were shown before.
				int j = Mathf.Max( 0, _logData.Count - MAX_LOGS );
				// For example, with 45 stored messages j is 15, so indices 44 down to 15 are
				// checked.
				for( int i = _logData.Count; --i >= j; )
				{
					LogData log = _logData[ i ];
					if( log.hasBeenSeen )
						break;
					log.hasBeenSeen = true;
					LogMessage( log );
				}
			}
		}
		public void UE_TogglePushOnError ()
		{
			bool toggle = !_components.togglePushOnError.activeSelf;
			_components.togglePushOnError.SetActive( toggle );
			_data.pushOnError = toggle;
		}
		public void UE_Clear ()
		{
			// Destroy takes effect at the end of the frame, so the counts are reset by hand here
			// rather than recounted.
			foreach( Transform child in _components.logContainer )
				Destroy( child.gameObject );
			_components.stackText.text = "Click a log to display its stack trace...";
			_components.errorCountText.text = "0";
			_components.logCountText.text = "0";
			_components.warningCountText.text = "0";
			_components.logAdminToolLogs.Clear();
		}
		public void UE_CopyStack ()
		{
			if( _components.stackText.text == string.Empty )
				return;
			string message = _components.stackText.text;
			// Copies through the Android clipboard plugin on Android, and always through Unity's system copy buffer.
#if UNITY_ANDROID && !UNITY_EDITOR
			AndroidJavaClass clipboard = new AndroidJavaClass( "jp.ne.donuts.uniclipboard.Clipboard" );
			clipboard.CallStatic( "setText", message );
#endif
			GUIUtility.systemCopyBuffer = message;
			_components.copiedScreen.SetActive( true );
		}
	}
}
