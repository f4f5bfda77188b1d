// Stand-in for Firebase: Crashlytics. Custom keys are kept in memory for tests to read.
using System.Collections.Generic;

namespace Firebase.Crashlytics
{
	public static class Crashlytics
	{
		public static readonly Dictionary<string, string> CustomKeys = new Dictionary<string, string>();

		static Crashlytics() { FirebaseMainThread.OnReset(() => { lock (CustomKeys) CustomKeys.Clear(); }); }

		public static void SetCustomKey(string key, string value) { lock (CustomKeys) CustomKeys[key] = value; }
	}
}
