// Stand-in for Firebase: Realtime Database, one in-memory JSON tree per database; listeners are raised on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public sealed class FirebaseDatabase
	{
		static readonly Dictionary<string, FirebaseDatabase> instances = new Dictionary<string, FirebaseDatabase>();
		static readonly Random random = new Random();

		// The tree: Dictionary<string, object> nodes with string, long, double and bool leaves. A write copies
		// the nodes on its path, so an older root stays a valid picture of the data before it.
		internal Dictionary<string, object> root = new Dictionary<string, object>();
		internal readonly List<Listener> listeners = new List<Listener>();
		readonly List<(string path, object value)> onDisconnect = new List<(string, object)>();

		public string Url { get; }
		FirebaseDatabase(string url) { Url = url; }

		static FirebaseDatabase()
		{
			FirebaseMainThread.OnReset(() =>
			{
				lock (instances)
					foreach (var db in instances.Values)
						lock (db) { db.root = new Dictionary<string, object>(); db.listeners.Clear(); db.onDisconnect.Clear(); }
			});
		}

		public static FirebaseDatabase DefaultInstance => GetInstance("default");

		public static FirebaseDatabase GetInstance(string url)
		{
			lock (instances)
			{
				if (!instances.TryGetValue(url, out var db)) instances[url] = db = new FirebaseDatabase(url);
				return db;
			}
		}

		public DatabaseReference RootReference => new DatabaseReference(this, "");
		public DatabaseReference GetReference(string path) => new DatabaseReference(this, Norm(path));

		// The connection drops: the queued on-disconnect writes run.
		public void GoOffline()
		{
			List<(string path, object value)> ops;
			lock (this) { ops = new List<(string, object)>(onDisconnect); onDisconnect.Clear(); }
			foreach (var op in ops) Write(op.path, op.value, false);
		}

		internal void AddOnDisconnect(string path, object value) { lock (this) { onDisconnect.RemoveAll(o => o.path == path); onDisconnect.Add((path, value)); } }
		internal void CancelOnDisconnect(string path) { lock (this) onDisconnect.RemoveAll(o => o.path == path || o.path.StartsWith(path + "/") || path == ""); }

		internal static string Norm(string path) => string.Join("/", (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
		internal static string Join(string a, string b) => Norm(a + "/" + b);

		// Push ids: time, a counter, then randomness, so they sort in creation order.
		internal static string PushId()
		{
			const string chars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
			long t = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			var sb = new StringBuilder();
			for (int i = 0; i < 8; i++) { sb.Insert(0, chars[(int)(t % 64)]); t /= 64; }
			sb.Append(System.Threading.Interlocked.Increment(ref pushCount).ToString("D8"));
			lock (random) for (int i = 0; i < 4; i++) sb.Append(chars[random.Next(64)]);
			return sb.ToString();
		}
		static long pushCount;

		internal static object GetAt(object node, string path)
		{
			if (path == "") return node;
			foreach (var part in path.Split('/'))
			{
				if (!(node is Dictionary<string, object> d) || !d.TryGetValue(part, out node)) return null;
			}
			return node;
		}

		static Dictionary<string, object> SetAt(Dictionary<string, object> node, string[] parts, int i, object value)
		{
			var copy = node == null ? new Dictionary<string, object>() : new Dictionary<string, object>(node);
			if (value == null && node == null) return null;
			object child = null;
			copy.TryGetValue(parts[i], out child);
			object next = i == parts.Length - 1 ? value : SetAt(child as Dictionary<string, object>, parts, i + 1, value);
			if (next == null) copy.Remove(parts[i]);
			else copy[parts[i]] = next;
			return copy.Count == 0 ? null : copy;
		}

		// Values are kept as Firebase returns them: whole numbers as long, other numbers as double, maps as dictionaries.
		internal static object Normalize(object v)
		{
			switch (v)
			{
				case null: return null;
				case string s: return s;
				case bool b: return b;
				case float f: return (double)f;
				case double d: return d;
				case decimal m: return (double)m;
				case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
				case IDictionary dict:
					// The stub stamps the local clock at write time, while the real database
					// resolves this placeholder with its server's clock.
					if (dict.Count == 1 && dict.Contains(".sv")) return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
					var r = new Dictionary<string, object>();
					foreach (DictionaryEntry e in dict) { var n = Normalize(e.Value); if (n != null) r[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = n; }
					return r.Count == 0 ? null : r;
				// Lists are stored as maps keyed "0", "1", and so on, and reads hand them back as
				// dictionaries, whereas the real SDK returns array-like data as a List<object>.
				case IEnumerable list:
					var l = new Dictionary<string, object>(); int i = 0;
					foreach (var x in list) { var n = Normalize(x); if (n != null) l[i.ToString(CultureInfo.InvariantCulture)] = n; i++; }
					return l.Count == 0 ? null : l;
				case IConvertible c: return c.ToInt64(CultureInfo.InvariantCulture);
				default: return v.ToString();
			}
		}

		internal static object Copy(object v)
		{
			if (v is Dictionary<string, object> d) return d.ToDictionary(p => p.Key, p => Copy(p.Value));
			return v;
		}

		internal void Write(string path, object value, bool normalized)
		{
			Dictionary<string, object> before, after;
			lock (this)
			{
				before = root;
				var v = normalized ? value : Normalize(value);
				after = root = path == "" ? (v as Dictionary<string, object> ?? new Dictionary<string, object>()) : (SetAt(root, path.Split('/'), 0, v) ?? new Dictionary<string, object>());
			}
			Notify(before, after, path);
		}

		internal void Update(string path, IDictionary<string, object> children)
		{
			Dictionary<string, object> before, after;
			lock (this)
			{
				before = root;
				foreach (var p in children)
				{
					var full = Join(path, p.Key);
					root = full == "" ? new Dictionary<string, object>() : (SetAt(root, full.Split('/'), 0, Normalize(p.Value)) ?? new Dictionary<string, object>());
				}
				after = root;
			}
			Notify(before, after, path);
		}

		static bool Related(string a, string b) => a == "" || b == "" || a == b || a.StartsWith(b + "/") || b.StartsWith(a + "/");
		static string Json(object v) => DataSnapshot.ToJson(v);

		void Notify(object before, object after, string path)
		{
			Listener[] ls;
			lock (this) ls = listeners.ToArray();
			foreach (var l in ls)
			{
				if (!Related(l.path, path)) continue;
				var oldV = GetAt(before, l.path);
				var newV = GetAt(after, l.path);
				if (Json(oldV) == Json(newV)) continue;
				var reference = new DatabaseReference(this, l.path);
				if (l.kind == EventKind.Value)
				{
					l.Raise(new ValueChangedEventArgs(new DataSnapshot(reference, Copy(newV))));
					continue;
				}
				var o = oldV as Dictionary<string, object> ?? new Dictionary<string, object>();
				var n = newV as Dictionary<string, object> ?? new Dictionary<string, object>();
				foreach (var key in n.Keys.OrderBy(k => k, StringComparer.Ordinal))
				{
					var snap = new DataSnapshot(reference.Child(key), Copy(n[key]));
					if (!o.ContainsKey(key)) { if (l.kind == EventKind.ChildAdded) l.Raise(new ChildChangedEventArgs(snap)); }
					else if (l.kind == EventKind.ChildChanged && Json(o[key]) != Json(n[key])) l.Raise(new ChildChangedEventArgs(snap));
				}
				if (l.kind == EventKind.ChildRemoved)
					foreach (var key in o.Keys.Where(k => !n.ContainsKey(k)).OrderBy(k => k, StringComparer.Ordinal))
						l.Raise(new ChildChangedEventArgs(new DataSnapshot(reference.Child(key), Copy(o[key]))));
			}
		}

		internal enum EventKind { Value, ChildAdded, ChildChanged, ChildRemoved }

		internal sealed class Listener
		{
			internal string path;
			internal EventKind kind;
			internal Delegate handler;
			internal bool removed;

			internal void Raise(EventArgs args)
			{
				FirebaseMainThread.Post(() =>
				{
					if (removed) return;
					if (args is ValueChangedEventArgs v) ((EventHandler<ValueChangedEventArgs>)handler)(this, v);
					else ((EventHandler<ChildChangedEventArgs>)handler)(this, (ChildChangedEventArgs)args);
				});
			}
		}

		internal void Listen(string path, EventKind kind, Delegate handler)
		{
			if (handler == null) return;
			var l = new Listener { path = path, kind = kind, handler = handler };
			object current;
			lock (this) { listeners.Add(l); current = GetAt(root, path); }
			// A new listener first hears the data already there, as the real database does.
			var reference = new DatabaseReference(this, path);
			if (kind == EventKind.Value) l.Raise(new ValueChangedEventArgs(new DataSnapshot(reference, Copy(current))));
			else if (kind == EventKind.ChildAdded && current is Dictionary<string, object> d)
				foreach (var key in d.Keys.OrderBy(k => k, StringComparer.Ordinal)) l.Raise(new ChildChangedEventArgs(new DataSnapshot(reference.Child(key), Copy(d[key]))));
		}

		internal void Unlisten(string path, EventKind kind, Delegate handler)
		{
			lock (this)
			{
				var l = listeners.FirstOrDefault(x => x.path == path && x.kind == kind && Equals(x.handler, handler));
				if (l == null) return;
				l.removed = true;
				listeners.Remove(l);
			}
		}
	}

	public class Query
	{
		internal readonly FirebaseDatabase db;
		internal readonly string path;
		internal int limitLast = -1;

		internal Query(FirebaseDatabase db, string path) { this.db = db; this.path = path; }

		public DatabaseReference Reference => new DatabaseReference(db, path);

		public Query LimitToLast(int limit) => new Query(db, path) { limitLast = limit };

		public Task<DataSnapshot> GetValueAsync()
		{
			object v;
			lock (db) v = FirebaseDatabase.Copy(FirebaseDatabase.GetAt(db.root, path));
			if (limitLast >= 0 && v is Dictionary<string, object> d)
			{
				// Keys are sorted as plain ordinal strings, so "10" comes before "9". The real
				// database puts keys that parse as 32-bit integers first, in numeric order, so a
				// limited read over numeric keys can keep different children here.
				var keep = d.Keys.OrderBy(k => k, StringComparer.Ordinal).Skip(Math.Max(0, d.Count - limitLast)).ToList();
				v = keep.Count == 0 ? null : keep.ToDictionary(k => k, k => d[k]);
			}
			return Task.FromResult(new DataSnapshot(Reference, v));
		}

		/// <summary>
		/// The event accessors pass only the path and ignore limitLast, so listeners on a
		/// LimitToLast query hear every child at the path, while the real SDK confines them to the
		/// limited window.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs> ValueChanged
		{
			add => db.Listen(path, FirebaseDatabase.EventKind.Value, value);
			remove => db.Unlisten(path, FirebaseDatabase.EventKind.Value, value);
		}
		public event EventHandler<ChildChangedEventArgs> ChildAdded
		{
			add => db.Listen(path, FirebaseDatabase.EventKind.ChildAdded, value);
			remove => db.Unlisten(path, FirebaseDatabase.EventKind.ChildAdded, value);
		}
		public event EventHandler<ChildChangedEventArgs> ChildChanged
		{
			add => db.Listen(path, FirebaseDatabase.EventKind.ChildChanged, value);
			remove => db.Unlisten(path, FirebaseDatabase.EventKind.ChildChanged, value);
		}
		public event EventHandler<ChildChangedEventArgs> ChildRemoved
		{
			add => db.Listen(path, FirebaseDatabase.EventKind.ChildRemoved, value);
			remove => db.Unlisten(path, FirebaseDatabase.EventKind.ChildRemoved, value);
		}
	}

	public sealed class DatabaseReference : Query
	{
		internal DatabaseReference(FirebaseDatabase db, string path) : base(db, path) { }

		public FirebaseDatabase Database => db;
		public string Key => path == "" ? null : path.Substring(path.LastIndexOf('/') + 1);
		public DatabaseReference Parent => path == "" ? null : new DatabaseReference(db, path.Contains("/") ? path.Substring(0, path.LastIndexOf('/')) : "");
		public DatabaseReference Root => new DatabaseReference(db, "");
		public DatabaseReference Child(string pathString) => new DatabaseReference(db, FirebaseDatabase.Join(path, pathString));
		public DatabaseReference Push() => Child(FirebaseDatabase.PushId());

		public Task SetValueAsync(object value) { db.Write(path, value, false); return Acked(); }
		public Task UpdateChildrenAsync(IDictionary<string, object> update) { db.Update(path, update); return Acked(); }
		public Task RemoveValueAsync() { db.Write(path, null, true); return Acked(); }
		// As with the SDK, local listeners hear a write before its task completes (the server's acknowledgement).
		static Task Acked() { var t = new TaskCompletionSource<bool>(); FirebaseMainThread.Post(() => t.SetResult(true)); return t.Task; }

		// The handler sees the current value and decides; the write happens in the same step, so no retry is needed.
		public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
		{
			MutableData data;
			lock (db)
			{
				data = new MutableData(Key, FirebaseDatabase.Copy(FirebaseDatabase.GetAt(db.root, path)));
				var result = transaction(data);
				if (!result.IsSuccess) return Task.FromResult(new DataSnapshot(this, FirebaseDatabase.Copy(FirebaseDatabase.GetAt(db.root, path))));
			}
			db.Write(path, data.Value, false);
			return GetValueAsync();
		}

		public OnDisconnect OnDisconnect() => new OnDisconnect(db, path);

		public override string ToString() => db.Url + "/" + path;
	}

	public sealed class OnDisconnect
	{
		readonly FirebaseDatabase db;
		readonly string path;
		internal OnDisconnect(FirebaseDatabase db, string path) { this.db = db; this.path = path; }

		public Task SetValue(object value) { db.AddOnDisconnect(path, FirebaseDatabase.Normalize(value)); return Task.CompletedTask; }
		public Task RemoveValue() { db.AddOnDisconnect(path, null); return Task.CompletedTask; }
		public Task Cancel() { db.CancelOnDisconnect(path); return Task.CompletedTask; }
	}

	public sealed class DataSnapshot
	{
		readonly object value;
		internal DataSnapshot(DatabaseReference reference, object value) { Reference = reference; this.value = value; }

		public DatabaseReference Reference { get; }
		public string Key => Reference.Key;
		public object Value => FirebaseDatabase.Copy(value);
		public bool Exists => value != null;
		public long ChildrenCount => value is Dictionary<string, object> d ? d.Count : 0;

		public IEnumerable<DataSnapshot> Children =>
			value is Dictionary<string, object> d
				? d.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => new DataSnapshot(Reference.Child(k), d[k])).ToList()
				: new List<DataSnapshot>();

		public DataSnapshot Child(string path) => new DataSnapshot(Reference.Child(path), FirebaseDatabase.GetAt(value, FirebaseDatabase.Norm(path)));
		public bool HasChild(string path) => FirebaseDatabase.GetAt(value, FirebaseDatabase.Norm(path)) != null;
		public string GetRawJsonValue() => value == null ? null : ToJson(value);

		internal static string ToJson(object v)
		{
			switch (v)
			{
				case null: return "null";
				case string s:
					var sb = new StringBuilder("\"");
					foreach (var c in s)
					{
						if (c == '"' || c == '\\') sb.Append('\\').Append(c);
						else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
					}
					return sb.Append('"').ToString();
				case bool b: return b ? "true" : "false";
				case double d: return d.ToString("R", CultureInfo.InvariantCulture);
				case Dictionary<string, object> m:
					return "{" + string.Join(",", m.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => ToJson(k) + ":" + ToJson(m[k]))) + "}";
				default: return Convert.ToString(v, CultureInfo.InvariantCulture);
			}
		}
	}

	public sealed class MutableData
	{
		internal MutableData(string key, object value) { Key = key; Value = value; }
		public string Key { get; }
		public object Value { get; set; }
	}

	public sealed class TransactionResult
	{
		public bool IsSuccess { get; private set; }
		/// <summary>
		/// The resultData argument is ignored here, and RunTransaction writes the MutableData it
		/// gave the handler. The real SDK stores the data passed in.
		/// </summary>
		public static TransactionResult Success(MutableData resultData) => new TransactionResult { IsSuccess = true };
		public static TransactionResult Abort() => new TransactionResult();
	}

	public sealed class DatabaseError
	{
		public string Message { get; }
	}

	public sealed class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
		public DataSnapshot Snapshot { get; }
		/// <summary>
		/// This stub never sets DatabaseError, so it is always null, while the real SDK fills it
		/// when a listener is cancelled.
		/// </summary>
		public DatabaseError DatabaseError { get; }
	}

	public sealed class ChildChangedEventArgs : EventArgs
	{
		public ChildChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
		public DataSnapshot Snapshot { get; }
		public DatabaseError DatabaseError { get; }
	}

	public static class ServerValue
	{
		// Written as the server's clock (milliseconds since 1970) when stored.
		public static readonly object Timestamp = new Dictionary<string, object> { { ".sv", "timestamp" } };
	}
}
