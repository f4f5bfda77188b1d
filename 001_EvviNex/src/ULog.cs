/*
 * Routes editor and development logging and assertions to the Unity console and, optionally, to
 * text files. Each public entry point builds its text with Compose, which formats the message,
 * wraps it with style and color, and puts a channel header in front. It then hands the text, a
 * LogType and an optional context object to Write, which picks the matching UnityEngine.Debug call
 * and appends the same text to every file registered by AddLogFile. Most entry points carry
 * Conditional attributes, so their calls are removed from builds where UNITY_EDITOR (or, for
 * assertions, DEVELOPMENT_BUILD) is not defined at the call site. The exceptions are the three
 * Unity* methods and the channel LogFormat that returns bool, which run in every build. The only
 * shared state is the logFiles list, and a file only receives lines written after it was added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EvviNex;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A static class with no instances; every overload collapses into the same Compose then Write pair
/// and differs only in which of channel, style, color, format arguments and context it passes
/// through.
/// </summary>
public static class ULog
{
	/// <summary>
	/// Prefix that Compose puts before a non-null channel name, so channel "AI" and message "ready"
	/// become "Channel: AI | ready".
	/// </summary>
	private const string channelHeader   = "Channel: ";
	private const string devBuildConditional = "DEVELOPMENT_BUILD";
    private const string unityEditorConditional = "UNITY_EDITOR";
	//-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void AddLogFile(string logFileName, string fileExtension = ".txt")
    {
        // Builds the path as persistentDataPath joined with name plus extension, so ("session")
        // gives ".../session.txt". The extension is appended verbatim, so it must include its dot,
        // and "txt" would give "sessiontxt". Nothing checks for duplicates, so registering a name
        // twice makes Write append every line to that file twice. The file is not created here;
        // File.AppendAllText creates it on the first write. Because this method is conditional on
        // UNITY_EDITOR, builds without it never register files and Write appends nothing.
        logFiles.Add(System.IO.Path.Combine(Application.persistentDataPath, logFileName + fileExtension));
    }

	//-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string message)
	{
		// Log overloads always pass null for the format arguments, so Compose never runs
		// string.Format and braces such as "{0}" in the message are printed literally. The context
		// object goes straight to Debug.Log, which links the console entry to that object in the
		// editor.
		Write(LogType.Log, Compose(null, null, null, message, null), context);
    }

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string message)
	{
		// Same as the context overload but with a null context, so the console entry is tied to no
		// object.
		Write(LogType.Log, Compose(null, null, null, message, null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenTextStyle style, string message)
	{
		// A style makes Compose run the message through EditorEx.GetRichTextString before any
		// color or channel is applied.
		Write(LogType.Log, Compose(null, style, null, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenTextStyle style, string message)
	{
		Write(LogType.Log, Compose(null, style, null, message, null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UnityEngine.Color color, string message)
	{
		// The UnityEngine.Color argument converts implicitly to the Color32 that Compose takes, so
		// each component is clamped and stored as a byte before the color wrapping is applied.
		Write(LogType.Log, Compose(null, null, color, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UnityEngine.Color color, string message)
	{
		Write(LogType.Log, Compose(null, null, color, message, null), null);
	}
    
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenTextStyle style, UnityEngine.Color color, string message )
	{
		Write(LogType.Log, Compose(null, style, color, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenTextStyle style, UnityEngine.Color color, string message )
	{
		Write(LogType.Log, Compose(null, style, color, message, null), null);
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, string message)
	{
		// A string channel only adds the "Channel: <name> | " header. A null channel leaves the
		// text without a header, the same as the channel-free overloads.
		Write(LogType.Log, Compose(channel, null, null, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, string message)
	{
		Write(LogType.Log, Compose(channel, null, null, message, null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, UGenTextStyle style, string message)
	{
		Write(LogType.Log, Compose(channel, style, null, message, null), context);
	}
		
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, UGenTextStyle style, string message)
	{
		Write(LogType.Log, Compose(channel, style, null, message, null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, UnityEngine.Color color, string message)
	{
		Write(LogType.Log, Compose(channel, null, color, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, UnityEngine.Color color, string message)
	{
		Write(LogType.Log, Compose(channel, null, color, message, null), null);
	}
    
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, string channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
		Write(LogType.Log, Compose(channel, style, color, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(string channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
		Write(LogType.Log, Compose(channel, style, color, message, null), null);
	}
		
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, string message)
	{
		// The channel name is whatever UGenChannel.ToString returns. It is computed before the
		// call reaches Write, but only when the call survives the UNITY_EDITOR condition.
		Write(LogType.Log, Compose(channel.ToString(), null, null, message, null), context);
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, string message)
	{
		Write(LogType.Log, Compose(channel.ToString(), null, null, message, null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, UGenTextStyle style, string message)
	{
		Write(LogType.Log, Compose(channel.ToString(), style, null, message, null), context);
	}
		
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, UGenTextStyle style, string message)
	{
		Write(LogType.Log, Compose(channel.ToString(), style, null, message, null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, UnityEngine.Color color, string message)
	{
		Write(LogType.Log, Compose(channel.ToString(), null, color, message, null), context);
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, UnityEngine.Color color, string message)
	{
		Write(LogType.Log, Compose(channel.ToString(), null, color, message, null), null);
	}
    
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(Object context, UGenChannel channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
		Write(LogType.Log, Compose(channel.ToString(), style, color, message, null), context);
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Log(UGenChannel channel, UGenTextStyle style, UnityEngine.Color color, string message )
	{
		Write(LogType.Log, Compose(channel.ToString(), style, color, message, null), null);
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void LogFormat(Object context, string message, params object[] par)
    {
        // With no extra arguments, par is an empty array and Compose skips string.Format, so "{0}"
        // stays literal. With arguments, the message must be a valid composite format string,
        // because a FormatException from string.Format is thrown before anything reaches the
        // console or files.
        Write(LogType.Log, Compose(null, null, null, message, par), context);
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void LogFormat(string message, params object[] par)
    {
        // Context-free form of LogFormat. A call with exactly two string arguments does not bind
        // here, because the channel overload below matches the second string exactly and wins
        // overload resolution.
        Write(LogType.Log, Compose(null, null, null, message, par), null);
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void LogFormat(Object context, string channel, string message, params object[] par)
    {
        // Channel and format arguments together; the header is added after formatting, so braces
        // in the channel name are never interpreted.
        Write(LogType.Log, Compose(channel, null, null, message, par), context);
    }
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    public static bool LogFormat(string channel, string message, params object[] par)
    {
        // This overload has no Conditional attribute, which only void methods may carry, so it
        // runs in every build, including players. A call such as LogFormat("AI", "ready") binds
        // here, treating the first string as the channel rather than as a format string.
        Write(LogType.Log, Compose(channel, null, null, message, par), null);
		// The result is always true, so the call can sit inside a boolean expression or an
		// assignment without changing its outcome.
		return true;
    }

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Warning(Object context, object message, params object[] par)
	{
		// Warnings take an object message whose ToString text is formatted with par when arguments
		// are given. A null message with arguments formats the empty string and yields an empty
		// entry.
		Write(LogType.Warning, Compose(null, null, null, message, par), context);
    }
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Warning(object message, params object[] par)
	{
		Write(LogType.Warning, Compose(null, null, null, message, par), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void WarningChannel(Object context, string channel, string message, params object[] par)
	{
		// Channel warnings use a distinct method name, so a string channel cannot be mistaken for
		// a format argument of the plain Warning overloads.
		Write(LogType.Warning, Compose(channel, null, null, message, par), context);
	}

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void WarningChannel(string channel, string message, params object[] par)
	{
		Write(LogType.Warning, Compose(channel, null, null, message, par), null);
    }
    

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, object message)
    {
        // Although the message is an object, these Error overloads pass no format arguments, so
        // the text is the message's ToString result as-is, or null for a null message.
        Write(LogType.Error, Compose(null, null, null, message, null), context);
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(object message)
    {
        Write(LogType.Error, Compose(null, null, null, message, null), null);
    }
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorFormat(Object context, object message, params object[] par)
	{
		// Formatted error; the same FormatException rule as LogFormat applies when par is
		// non-empty and the message has bad placeholders.
		Write(LogType.Error, Compose(null, null, null, message, par), context);
    }

    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorFormat(object message, params object[] par)
	{
		Write(LogType.Error, Compose(null, null, null, message, par), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorChannel(Object context, string channel, string message, params object[] par)
	{
		// Context-bound channel error; the header is added after formatting and styling, so it
		// stays outside any rich-text tags.
		Write(LogType.Error, Compose(channel, null, null, message, par), context);
    }
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void ErrorChannel(string channel, string message, params object[] par)
	{
		Write(LogType.Error, Compose(channel, null, null, message, par), null);
    }
    
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, UGenTextStyle style, string message)
	{
		// Styled error; only the style wrapping is applied, with no color and no channel header.
		Write(LogType.Error, Compose(null, style, null, message, null), context);
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(UGenTextStyle style, string message)
	{
		Write(LogType.Error, Compose(null, style, null, message, null), null);
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, UnityEngine.Color color, string message)
	{
		Write(LogType.Error, Compose(null, null, color, message, null), context);
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(UnityEngine.Color color, string message)
	{
		Write(LogType.Error, Compose(null, null, color, message, null), null);
	}
	
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(Object context, UGenTextStyle style, UnityEngine.Color color, string message)
	{
		// Style and color combined; Compose applies the style first and then the color around it.
		Write(LogType.Error, Compose(null, style, color, message, null), context);
	}
	
    //-------------------------------------------------------------------------
    [StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    public static void Error(UGenTextStyle style, UnityEngine.Color color, string message)
	{
		Write(LogType.Error, Compose(null, style, color, message, null), null);
	}

	// ASSERTS
	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(object message, Object context = null)
	{
		// Assertion methods carry two Conditional attributes, so a call is kept when either
		// UNITY_EDITOR or DEVELOPMENT_BUILD is defined where the call is compiled. These internal
		// Assert overloads check nothing and always write their message through
		// Debug.LogAssertion.
		Write(LogType.Assert, Compose(null, null, null, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(UGenTextStyle style, object message, Object context = null)
	{
		// Styled variant of the unconditional Assert; as with the others, the context defaults to
		// null when the caller omits it.
		Write(LogType.Assert, Compose(null, style, null, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(Color32 color, object message, Object context = null)
	{
		// The assertion overloads take Color32 directly, unlike the logging overloads that accept
		// UnityEngine.Color.
		Write(LogType.Assert, Compose(null, null, color, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    internal static void Assert(UGenTextStyle style, Color32 color, object message, Object context = null)
	{
		Write(LogType.Assert, Compose(null, style, color, message, null), context);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(bool condition, string message = null)
	{
		// Writes only when the condition is false and never throws, so execution continues after a
		// failed assertion. A null message falls back to the built-in failure text.
		if (!condition)
			Write(LogType.Assert, Compose(null, null, null, message ?? "Assertion failed: expected true", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(UGenTextStyle style, bool condition, string message)
	{
		// The message has no default here, but passing null still falls back to the default text
		// through the ?? operator.
		if (!condition)
			Write(LogType.Assert, Compose(null, style, null, message ?? "Assertion failed: expected true", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(Color32 color, bool condition, string message)
	{
		// Color-only variant of AssertTrue; the reporting and fallback rules are the same.
		if (!condition)
			Write(LogType.Assert, Compose(null, null, color, message ?? "Assertion failed: expected true", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertTrue(UGenTextStyle style, Color32 color, bool condition, string message)
	{
		if (!condition)
			Write(LogType.Assert, Compose(null, style, color, message ?? "Assertion failed: expected true", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(bool condition, string message = null)
	{
		// Mirror of AssertTrue: a true condition is the failure that gets written.
		if (condition)
			Write(LogType.Assert, Compose(null, null, null, message ?? "Assertion failed: expected false", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(UGenTextStyle style, bool condition, string message)
	{
		if (condition)
			Write(LogType.Assert, Compose(null, style, null, message ?? "Assertion failed: expected false", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(Color32 color, bool condition, string message)
	{
		if (condition)
			Write(LogType.Assert, Compose(null, null, color, message ?? "Assertion failed: expected false", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFalse(UGenTextStyle style, Color32 color, bool condition, string message)
	{
		if (condition)
			Write(LogType.Assert, Compose(null, style, color, message ?? "Assertion failed: expected false", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(T expected, T actual, string message = null)
	{
		// Compares with EqualityComparer<T>.Default, which uses IEquatable<T> when T implements it
		// and object.Equals otherwise. Floats are therefore compared exactly here;
		// AssertAlmostEqual allows a tolerance. For example, AssertAreEqual(3, 4) writes
		// "Assertion failed: Values are not equal (expected: 3, actual: 4)".
		if (!EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		// A null comparer falls back to the default comparer instead of failing, so callers can
		// pass one optionally.
		if (!(comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, T expected, T actual, string message)
	{
		// Styled form; Values builds the failure text first and Compose then wraps that whole
		// string, including the expected and actual part.
		if (!EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(Color32 color, T expected, T actual, string message)
	{
		if (!EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message)
	{
		if (!EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		// Style plus optional comparer; a null comparer falls back to the default comparer, as in
		// the unstyled overload.
		if (!(comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		if (!(comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAreEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		if (!(comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are not equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(T expected, T actual, string message = null)
	{
		// Inverse check: it writes when the two values are equal. The failure text still labels
		// them "expected" and "actual", so AssertNotEqual(5, 5) reports "Assertion failed: Values
		// are equal (expected: 5, actual: 5)".
		if (EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		// As with AssertAreEqual, a null comparer means EqualityComparer<T>.Default.
		if ((comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, T expected, T actual, string message)
	{
		if (EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(Color32 color, T expected, T actual, string message)
	{
		if (EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message)
	{
		// Style and color with the default comparer; the failure text is the same as in the plain
		// AssertNotEqual.
		if (EqualityComparer<T>.Default.Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		if ((comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		if ((comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotEqual<T>(UGenTextStyle style, Color32 color, T expected, T actual, string message, IEqualityComparer<T> comparer)
	{
		if ((comparer ?? EqualityComparer<T>.Default).Equals(expected, actual))
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(Object value, string message)
	{
		// For a UnityEngine.Object parameter, != uses Unity's overloaded operator, so a destroyed
		// object compares equal to null and passes. This overload only binds when the argument's
		// static type is exactly Object and a message is given. For subclasses such as a
		// GameObject, the generic overload below matches T exactly and is chosen.
		if (value != null)
			Write(LogType.Assert, Compose(null, null, null, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull<T>(T value, string message = null) where T : class
	{
		// With only a class constraint, != on T is a plain reference comparison, so Unity's null
		// overload does not apply. A destroyed object that still has a managed reference counts as
		// non-null here.
		if (value != null)
			Write(LogType.Assert, Compose(null, null, null, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(UGenTextStyle style, Object value, string message)
	{
		// Styled form of the Object overload; it still uses Unity's null comparison.
		if (value != null)
			Write(LogType.Assert, Compose(null, style, null, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(Color32 color, Object value, string message)
	{
		if (value != null)
			Write(LogType.Assert, Compose(null, null, color, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull(UGenTextStyle style, Color32 color, Object value, string message)
	{
		if (value != null)
			Write(LogType.Assert, Compose(null, style, color, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull<T>(UGenTextStyle style, T value, string message = null) where T : class
	{
		// Generic styled form; the comparison is by reference, as in the other generic
		// AssertIsNull overloads.
		if (value != null)
			Write(LogType.Assert, Compose(null, style, null, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertIsNull<T>(Color32 color, T value, string message = null) where T : class
	{
		if (value != null)
			Write(LogType.Assert, Compose(null, null, color, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNull<T>(UGenTextStyle style, Color32 color, T value, string message = null) where T : class
	{
		if (value != null)
			Write(LogType.Assert, Compose(null, style, color, message ?? "Assertion failed: value is not null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(Object value, string message)
	{
		// Unity's == makes a destroyed object count as null, so this overload reports a failure
		// for it. The generic overload, chosen for subclass arguments, compares by reference
		// instead.
		if (value == null)
			Write(LogType.Assert, Compose(null, null, null, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")] 
	public static void AssertIsNotNull<T>(T value, string message = null) where T : class
	{
		// Reference check on T: a destroyed Unity object passed through here is not reported,
		// because its managed reference is not null.
		if (value == null)
			Write(LogType.Assert, Compose(null, null, null, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(UGenTextStyle style, Object value, string message)
	{
		if (value == null)
			Write(LogType.Assert, Compose(null, style, null, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(Color32 color, Object value, string message)
	{
		// Color form of the Object overload; it uses the same Unity null comparison.
		if (value == null)
			Write(LogType.Assert, Compose(null, null, color, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull(UGenTextStyle style, Color32 color, Object value, string message)
	{
		if (value == null)
			Write(LogType.Assert, Compose(null, style, color, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull<T>(UGenTextStyle style, T value, string message = null) where T : class
	{
		if (value == null)
			Write(LogType.Assert, Compose(null, style, null, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull<T>(Color32 color, T value, string message = null) where T : class
	{
		if (value == null)
			Write(LogType.Assert, Compose(null, null, color, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertIsNotNull<T>(UGenTextStyle style, Color32 color, T value, string message = null) where T : class
	{
		if (value == null)
			Write(LogType.Assert, Compose(null, style, color, message ?? "Assertion failed: value is null", null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(float expected, float actual, string message = null)
	{
		// Fails when the absolute difference is strictly greater than defaultTolerance, so a
		// difference exactly equal to the tolerance passes. For example, 1.0 against 1.00002
		// differ by about 2e-5 and fail. If either value is NaN, the comparison is false and
		// nothing is written.
		if (Math.Abs(expected - actual) > defaultTolerance)
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(float expected, float actual, float tolerance, string message = null)
	{
		// Caller-chosen tolerance. A negative tolerance makes every finite pair fail, because the
		// absolute difference is never below zero.
		if (Math.Abs(expected - actual) > tolerance)
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, float expected, float actual, string message)
	{
		// Styled form that uses the shared defaultTolerance.
		if (Math.Abs(expected - actual) > defaultTolerance)
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(Color32 color, float expected, float actual, string message)
	{
		if (Math.Abs(expected - actual) > defaultTolerance)
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, string message)
	{
		if (Math.Abs(expected - actual) > defaultTolerance)
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, float expected, float actual, float tolerance, string message)
	{
		if (Math.Abs(expected - actual) > tolerance)
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(Color32 color, float expected, float actual, float tolerance, string message)
	{
		if (Math.Abs(expected - actual) > tolerance)
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, float tolerance, string message)
	{
		// Style, color and explicit tolerance together; the boundary rule is the same strict
		// greater-than.
		if (Math.Abs(expected - actual) > tolerance)
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are not almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(float expected, float actual, string message = null)
	{
		// Uses <= so it fails exactly where AssertAlmostEqual passes, including a difference equal
		// to the tolerance. NaN makes <= false too, so a NaN pair passes both checks.
		if (Math.Abs(expected - actual) <= defaultTolerance)
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(float expected, float actual, float tolerance, string message = null)
	{
		// With a tolerance of 0, only bit-equal floats are reported, apart from +0 and -0, whose
		// difference is also 0.
		if (Math.Abs(expected - actual) <= tolerance)
			Write(LogType.Assert, Compose(null, null, null, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, float expected, float actual, string message)
	{
		if (Math.Abs(expected - actual) <= defaultTolerance)
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(Color32 color, float expected, float actual, string message)
	{
		if (Math.Abs(expected - actual) <= defaultTolerance)
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, string message)
	{
		if (Math.Abs(expected - actual) <= defaultTolerance)
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, float expected, float actual, float tolerance, string message)
	{
		if (Math.Abs(expected - actual) <= tolerance)
			Write(LogType.Assert, Compose(null, style, null, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(Color32 color, float expected, float actual, float tolerance, string message)
	{
		if (Math.Abs(expected - actual) <= tolerance)
			Write(LogType.Assert, Compose(null, null, color, Values(message, "Values are almost equal", expected, actual), null), null);
	}

	//-------------------------------------------------------------------------
	[StackTraceIgnore]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
	public static void AssertNotAlmostEqual(UGenTextStyle style, Color32 color, float expected, float actual, float tolerance, string message)
	{
		// The floats in the failure text are printed by string.Format, so the decimal separator
		// follows the current culture.
		if (Math.Abs(expected - actual) <= tolerance)
			Write(LogType.Assert, Compose(null, style, color, Values(message, "Values are almost equal", expected, actual), null), null);
    }
    //-------------------------------------------------------------------------
    [LogUnityOnly]
    public static void UnityLog(object message)
	{
		// The Unity* methods skip Compose and pass toFiles false. The raw message object goes to
		// the console, and registered files never see it. They have no Conditional attribute, so
		// they also run in player builds.
		Write(LogType.Log, message, null, false);
	}
	
    //-------------------------------------------------------------------------
    [LogUnityOnly]
    public static void UnityWarning(object message)
	{
		// Warning counterpart: it sends the raw message to Debug.LogWarning and writes nothing to
		// files.
		Write(LogType.Warning, message, null, false);
	}
	
	//-------------------------------------------------------------------------
    [LogUnityOnly]
    public static void UnityError(object message)
	{
		// Error counterpart: it sends the raw message to Debug.LogError and writes nothing to
		// files.
		Write(LogType.Error, message, null, false);
	}

	/// <summary>
	/// This is an absolute, not relative, tolerance. Near 1000 the gap between adjacent floats is
	/// about 6.1e-5, so any two distinct floats of that size fail AssertAlmostEqual.
	/// </summary>
	const float defaultTolerance = 0.00001f;
	/// <summary>
	/// The only shared state. The readonly field fixes the list reference, while AddLogFile appends
	/// to its contents and Write iterates them on every file-bound entry.
	/// </summary>
	static readonly List<string> logFiles = new List<string>();

	/// <summary>
	/// Style goes innermost, then the color tag, then the channel header in front; par formats
	/// the message when given.
	/// </summary>
	static string Compose(string channel, UGenTextStyle? style, Color32? color, object message, object[] par)
	{
		// Formatting happens only when par has at least one element. A null message then formats
		// "" instead of throwing. Without arguments, a null message stays null and later prints as
		// an empty entry.
		string text = par != null && par.Length > 0 ? string.Format(message?.ToString() ?? "", par) : message?.ToString();
		// A null style skips wrapping entirely, leaving the text exactly as formatted.
		if (style.HasValue)
			text = EditorEx.GetRichTextString(text, style.Value);
		// The color wrapping is applied to the already styled text, so the color tag encloses the
		// style markup.
		if (color.HasValue)
			text = EditorEx.GetRichTextString(text, color.Value);
		// The header is concatenated outside the wrapping, so it carries no style or color. A null
		// text still produces "Channel: AI | " because string concatenation treats null as empty.
		return channel == null ? text : channelHeader + channel + " | " + text;
	}

	/// <summary>
	/// The ?? binds looser than +, so a caller's message replaces the whole "Assertion failed: ..."
	/// prefix rather than being appended to it. A null expected or actual prints as empty between
	/// the labels.
	/// </summary>
	static string Values<T>(string message, string failure, T expected, T actual)
		=> string.Format("{0} (expected: {1}, actual: {2})", message ?? "Assertion failed: " + failure, expected, actual);

	/// <summary>Sends the text to the Unity log and appends it to each file added by AddLogFile.</summary>
	static void Write(LogType type, object text, Object context, bool toFiles = true)
	{
		// LogType selects the Debug method so the console shows the right severity icon and
		// filtering.
		switch (type)
		{
			// The context object goes to the console entry so selecting it highlights that object
			// in the editor.
			case LogType.Warning: UnityEngine.Debug.LogWarning(text, context); break;
			case LogType.Error: UnityEngine.Debug.LogError(text, context); break;
			// LogAssertion keeps assertion failures separate from errors in the console without
			// throwing or stopping execution.
			case LogType.Assert: UnityEngine.Debug.LogAssertion(text, context); break;
			// LogType.Log and any other value not matched above fall through to the plain
			// Debug.Log.
			default: UnityEngine.Debug.Log(text, context); break;
		}
		// Files are written after the console call, so an IO exception from AppendAllText surfaces
		// with the console entry already made. Each line looks like "[Warning] Channel: AI | low
		// fuel". It includes any rich-text tags Compose added, and a new file is created on the
		// first append if needed.
		if (toFiles)
			foreach (var file in logFiles)
				System.IO.File.AppendAllText(file, "[" + type + "] " + text + Environment.NewLine);
	}
}
