/*
 * Checks that ULog passes each kind of message to Unity's log callback with the right LogType and
 * final text, copies file-logged lines into a file under persistentDataPath, and logs assertions
 * only when they fail. The constructor hooks OnLog to Application.logMessageReceivedThreaded and
 * Dispose unhooks it before the base teardown, so each test reads what arrived while it ran from
 * the logs list.
 */
#define UNITY_EDITOR // ULog's calls are kept where the editor symbol is set, as in the Unity editor
using System.Collections.Generic;
using System.IO;
using EvviNex;
using UnityEngine;
using Xunit;

namespace Tests.EvviNexLib
{
    public class E4_Tests : EngineTest
    {
        readonly List<(LogType type, string text)> logs = new List<(LogType, string)>();
        /// <summary>
        /// Unity passes the message, the stack trace and the type; only the message and the type
        /// are kept, in arrival order.
        /// </summary>
        void OnLog(string c, string s, LogType t) => logs.Add((t, c));

        public E4_Tests() => Application.logMessageReceivedThreaded += OnLog;
        public override void Dispose() { Application.logMessageReceivedThreaded -= OnLog; base.Dispose(); }

        [Fact]
        public void E4_ULogReachesTheUnityLog()
        {
            ULog.AddLogFile("e4log");
            ULog.Log("plain");
            // The channel prefix comes first, then the colour as hex (red is FF0000) wrapped
            // around the bold tag.
            ULog.Log(UGenChannel.Audio, UGenTextStyle.Bold, Color.red, "styled");
            ULog.Warning("w {0}", 7);
            ULog.ErrorChannel("Net", "lost {0}", "host");
            ULog.UnityLog("unity only");
            Assert.Equal(new[] {
                (LogType.Log, "plain"),
                (LogType.Log, "Channel: Audio | <color=#FF0000><b>styled</b></color>"),
                (LogType.Warning, "w 7"),
                (LogType.Error, "Channel: Net | lost host"),
                (LogType.Log, "unity only") }, logs);
            var file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "e4log.txt"));
            Assert.Contains("[Error] Channel: Net | lost host", file);
            // UnityLog reaches the callback above but is not written to the file, unlike the Error
            // line, which the file stores with a bracketed level.
            Assert.DoesNotContain("unity only", file);
        }

        [Fact]
        public void E4_AssertsReportOnlyFailedConditions()
        {
            ULog.AssertTrue(true, "fine");
            ULog.AssertAreEqual(2, 2);
            ULog.AssertIsNotNull(new object());
            Assert.Empty(logs);
            ULog.AssertTrue(false);
            ULog.AssertAreEqual(1, 2, "count");
            ULog.AssertAlmostEqual(1f, 1.5f);
            ULog.AssertIsNull(new object(), "must be null");
            Assert.All(logs, l => Assert.Equal(LogType.Assert, l.type));
            // With no message a failed AssertTrue uses the default text; with a message
            // AssertAreEqual appends expected and actual, while AssertIsNull logs the message
            // alone.
            Assert.Equal("Assertion failed: expected true", logs[0].text);
            Assert.Equal("count (expected: 1, actual: 2)", logs[1].text);
            Assert.StartsWith("Assertion failed: Values are not almost equal", logs[2].text);
            Assert.Equal("must be null", logs[3].text);
        }
    }
}
