// Stand-in for Firebase: Remote Config. The server's values come from a test through ServerValues; the game supplies its own defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
	public enum ValueSource { StaticValue, RemoteValue, DefaultValue }

	public struct ConfigValue
	{
		readonly string value;
		internal ConfigValue(string value, ValueSource source) { this.value = value; Source = source; }

		public ValueSource Source { get; }
		public string StringValue => value ?? "";
		public long LongValue => long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : (long)DoubleValue;
		public double DoubleValue => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
	}

	public sealed class FirebaseRemoteConfig
	{
		// Test hook: the values the console would hold; they take effect on the next fetch and activate.
		public static readonly Dictionary<string, string> ServerValues = new Dictionary<string, string>();
		static FirebaseRemoteConfig instance;

		static FirebaseRemoteConfig() { FirebaseMainThread.OnReset(() => { lock (ServerValues) ServerValues.Clear(); instance = null; }); }

		readonly Dictionary<string, string> active = new Dictionary<string, string>();
		Dictionary<string, string> fetched;

		public static FirebaseRemoteConfig DefaultInstance => instance ?? (instance = new FirebaseRemoteConfig());

		public Task FetchAsync()
		{
			lock (ServerValues) fetched = new Dictionary<string, string>(ServerValues);
			return Task.CompletedTask;
		}

		public Task<bool> ActivateAsync()
		{
			lock (this)
			{
				if (fetched == null) return Task.FromResult(false);
				active.Clear();
				foreach (var p in fetched) active[p.Key] = p.Value;
				fetched = null;
			}
			return Task.FromResult(true);
		}

		public async Task<bool> FetchAndActivateAsync()
		{
			await FetchAsync();
			return await ActivateAsync();
		}

		public ConfigValue GetValue(string key)
		{
			lock (this)
			{
				if (active.TryGetValue(key, out var v)) return new ConfigValue(v, ValueSource.RemoteValue);
			}
			// No defaults can be registered in this stub, so a key missing from the last
			// activation always comes back empty with source StaticValue. The real SDK would give
			// the registered default with source DefaultValue.
			return new ConfigValue(null, ValueSource.StaticValue);
		}
	}
}
