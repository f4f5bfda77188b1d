using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Base of the job tests: a clean engine world per test, with its own data folder, stepped frame by frame.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineHost.Reset();
            EngineHost.DataRoot = Path.Combine(Path.GetTempPath(), "sandbox-tests", GetType().Name + "-" + Guid.NewGuid().ToString("N"));
            EngineHost.PersistentDataPath = null;
            // SyncContext: no main thread installed, no work queued from an earlier test
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            typeof(SyncContext).GetField("mainThreadId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
            ((System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>)typeof(SyncContext).GetField("queue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // Lists and events that outlive the objects an earlier test's world held
            ((System.Collections.Generic.List<GameObject>)typeof(FloatingText).GetField("_pool", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            foreach (var f in new[] { "cache", "pending" }) ((System.Collections.IDictionary)typeof(AvatarPortraitCache).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // The game runs one socket thread at a time: one left by an earlier test ends before this test may start another
            if (SocketThreads() > 0) { u.SocketManager.Shutdown(); for (var end = DateTime.UtcNow.AddSeconds(30); SocketThreads() > 0 && DateTime.UtcNow < end;) System.Threading.Thread.Sleep(50); }
            global::AI.Core.AIManager.allAis.Clear(); AiWander.allAis.Clear(); Team.teamChanged = null; ScoreManager.hasGameEnded = false;
        }

        public virtual void Dispose() => EngineHost.Reset();

        protected static int SocketThreads() => !Directory.Exists("/proc/self/task") ? 0 : System.Linq.Enumerable.Count(Directory.GetDirectories("/proc/self/task"),
            t => { try { return File.ReadAllText(t + "/comm").StartsWith("DaldatecSocket"); } catch (IOException) { return false; } });

        /// <summary>Adds a component on a new active object, as a scene would.</summary>
        protected static T Add<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

        /// <summary>Sets a serialized field (private or public) as the scene or prefab would.</summary>
        protected static void Set(object target, string field, object value)
        {
            var t = target.GetType();
            FieldInfo f = null;
            for (; t != null && f == null; t = t.BaseType) f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (f == null) throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(f.IsStatic ? null : target, value);
        }

        protected static T Get<T>(object target, string field)
        {
            var t = target.GetType();
            FieldInfo f = null;
            for (; t != null && f == null; t = t.BaseType) f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (f == null) throw new MissingFieldException(target.GetType().Name, field);
            return (T)f.GetValue(f.IsStatic ? null : target);
        }
    }
}
