using System;
using System.Collections.Generic;
using System.Diagnostics;
using EvviNex;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// All members are static, so this class holds no state between calls. [Conditional] removes a call
/// at each call site when the symbol is not defined in the caller's build. That removal includes
/// evaluating the arguments, so string concatenation or formatting passed to a stripped call costs
/// nothing. The Log, Warning and Error overloads carry only UNITY_EDITOR, so they vanish from every
/// player build, development builds included. Assert and AssertXxx carry both UNITY_EDITOR and
/// DEVELOPMENT_BUILD; stacked Conditional attributes keep the call when either symbol is defined,
/// so assertions survive in development players. UnityLog, UnityWarning and UnityError have no
/// Conditional attribute, so their calls stay in every build. The C# compiler only accepts
/// [Conditional] on methods that return void. Any overload given a return value cannot be stripped
/// this way and will be called in all builds.
/// </summary>
public static class ULog
{
	/// <summary>
	/// This is the text placed before a channel name, so a channel "Audio" would read as "Channel:
	/// Audio". It ends with a space so the name does not run into the colon.
	/// </summary>
	private const string channelHeader   = "Channel: ";
	/// <summary>
	/// The [Conditional] attributes below use the literal "DEVELOPMENT_BUILD", not this constant.
	/// Editing this value does not change which calls are stripped, so the two must be kept in step
	/// by hand. The symbol must match the define Unity sets for development players exactly,
	/// including case. Otherwise assertions would disappear from those builds.
	/// </summary>
	private const string devBuildConditional = "DEVELOPMENT_BUILD";
    /// <summary>
    /// Like the constant above, this mirrors the literal "UNITY_EDITOR" written in each
    /// [Conditional] attribute, and renaming it here changes no stripping. Preprocessor symbols are
    /// case-sensitive, so "Unity_Editor" would match no build and silently remove every call.
    /// </summary>
    private const string unityEditorConditional = "UNITY_EDITOR";
	//-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void AddLogFile(string logFileName, string fileExtension = ".txt")
    {
    }

	//-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string message)
	{
    }

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenTextStyle style, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenTextStyle style, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UnityEngine.Color color, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UnityEngine.Color color, string message)
	{
	}
    
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenTextStyle style, UnityEngine.Color color, string message )
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenTextStyle style, UnityEngine.Color color, string message )
	{
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, UGenTextStyle style, string message)
	{
	}
		
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, UGenTextStyle style, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, UnityEngine.Color color, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, UnityEngine.Color color, string message)
	{
	}
    
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
	}
		
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, string message)
	{
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, UGenTextStyle style, string message)
	{
	}
		
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, UGenTextStyle style, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, UnityEngine.Color color, string message)
	{
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, UnityEngine.Color color, string message)
	{
	}
    
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void LogFormat(Object context, string message, params object[] par)
    {
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void LogFormat(string message, params object[] par)
    {
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void LogFormat(Object context, string channel, string message, params object[] par)
    {
    }
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    public static bool LogFormat(string channel, string message, params object[] par)
    {
		// This overload has no [Conditional] attribute because it returns bool, and the compiler
		// rejects Conditional on non-void methods. Its call therefore stays in release builds, and
		// it always returns true. Overload resolution also matters here. A call such as
		// LogFormat("a {0}", "b") fits both this method and LogFormat(string, params object[]).
		// The compiler prefers this one, because passing "b" as a string parameter is a better
		// conversion than boxing it into the object[] params. So a two-string format call meant to
		// be stripped lands here and survives in player builds. Also, because it is never
		// stripped, the caller always evaluates its arguments. Any expression passed in is
		// computed even where nothing is logged.
		return true;
    }

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Warning(Object context, object message, params object[] par)
	{
    }
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Warning(object message, params object[] par)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void WarningChannel(Object context, string channel, string message, params object[] par)
	{
	}

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void WarningChannel(string channel, string message, params object[] par)
	{
    }
    

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, object message)
    {
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(object message)
    {
    }
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorFormat(Object context, object message, params object[] par)
	{
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorFormat(object message, params object[] par)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorChannel(Object context, string channel, string message, params object[] par)
	{
    }
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorChannel(string channel, string message, params object[] par)
	{
    }
    
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, UGenTextStyle style, string message)
	{
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(UGenTextStyle style, string message)
	{
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, UnityEngine.Color color, string message)
	{
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(UnityEngine.Color color, string message)
	{
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, UGenTextStyle style, UnityEngine.Color color, string message)
	{
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(UGenTextStyle style, UnityEngine.Color color, string message)
	{
	}

	// ASSERTS
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(object message, Object context = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(UGenTextStyle style, object message, Object context = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(Color32 color, object message, Object context = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(UGenTextStyle style, Color32 color, object message, Object context = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(bool condition, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(UGenTextStyle style, bool condition, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(Color32 color, bool condition, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(UGenTextStyle style, Color32 color, bool condition, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(bool condition, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(UGenTextStyle style, bool condition, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(Color32 color, bool condition, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(UGenTextStyle style, Color32 color, bool condition, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(T expected, T actual, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, T expected, T actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(Color32 color, T expected, T actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(T expected, T actual, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, T expected, T actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(Color32 color, T expected, T actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull<T>(T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(UGenTextStyle style, Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(Color32 color, Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(UGenTextStyle style, Color32 color, Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull<T>(UGenTextStyle style, T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertIsNull<T>(Color32 color, T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull<T>(UGenTextStyle style, Color32 color, T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")] 
	public static void AssertIsNotNull<T>(T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(UGenTextStyle style, Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(Color32 color, Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(UGenTextStyle style, Color32 color, Object value, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull<T>(UGenTextStyle style, T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull<T>(Color32 color, T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull<T>(UGenTextStyle style, Color32 color, T value, string message = null) where T : class
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(float expected, float actual, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(float expected, float actual, float tolerance, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, float expected, float actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(Color32 color, float expected, float actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, float expected, float actual, float tolerance, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(Color32 color, float expected, float actual, float tolerance, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, float tolerance, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(float expected, float actual, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(float expected, float actual, float tolerance, string message = null)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, float expected, float actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(Color32 color, float expected, float actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, float expected, float actual, float tolerance, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(Color32 color, float expected, float actual, float tolerance, string message)
	{
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, float tolerance, string message)
	{
    }
    //-------------------------------------------------------------------------
    [LogUnityOnly]
    public static void UnityLog(object message)
	{
	}
	
    //-------------------------------------------------------------------------
    [LogUnityOnly]
    public static void UnityWarning(object message)
	{
	}
	
	//-------------------------------------------------------------------------
    [LogUnityOnly]
    public static void UnityError(object message)
	{
	}
}
