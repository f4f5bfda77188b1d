// Stand-in for Firebase: Analytics. Logged events and user properties are kept in memory for tests to read.
using System.Collections.Generic;

namespace Firebase.Analytics
{
	public sealed class Parameter
	{
		public string Name { get; }
		public object Value { get; }
		public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
		public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
		public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
		public override string ToString() => Name + "=" + Value;
	}

	public static class FirebaseAnalytics
	{
		public const string EventEcommercePurchase = "ecommerce_purchase";
		public const string EventSpendVirtualCurrency = "spend_virtual_currency";
		public const string ParameterCurrency = "currency";
		public const string ParameterItemName = "item_name";
		public const string ParameterQuantity = "quantity";
		public const string ParameterTransactionId = "transaction_id";
		public const string ParameterValue = "value";

		public static readonly List<(string name, Parameter[] parameters)> Events = new List<(string, Parameter[])>();
		public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();

		/// <summary>
		/// Unlike the real SDK, which sends events to Firebase and exposes none of them, this stub
		/// keeps events and user properties readable and wipes them on every engine reset.
		/// </summary>
		static FirebaseAnalytics() { FirebaseMainThread.OnReset(() => { lock (Events) Events.Clear(); lock (UserProperties) UserProperties.Clear(); }); }

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			lock (Events) Events.Add((name, parameters ?? new Parameter[0]));
		}

		public static void SetUserProperty(string name, string property)
		{
			lock (UserProperties)
			{
				if (property == null) UserProperties.Remove(name);
				else UserProperties[name] = property;
			}
		}
	}
}
