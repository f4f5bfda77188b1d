// Stand-in for Firebase: Cloud Messaging. Topics are kept; a test delivers a token or a message, raised on the main thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Messaging
{
	public sealed class FirebaseNotification
	{
		public string Body { get; set; }
	}

	public sealed class FirebaseMessage
	{
		public string From { get; set; }
		public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
		public FirebaseNotification Notification { get; set; }
	}

	public sealed class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get; }
		public MessageReceivedEventArgs(FirebaseMessage msg) { Message = msg; }
	}

	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public string Token { get; }
		public TokenReceivedEventArgs(string token) { Token = token; }
	}

	public static class FirebaseMessaging
	{
		public static readonly HashSet<string> Topics = new HashSet<string>();
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

		static FirebaseMessaging() { FirebaseMainThread.OnReset(() => { lock (Topics) Topics.Clear(); }); }

		/// <summary>
		/// Completes at once and only records the topic, unlike the real SDK, whose task finishes
		/// after the service confirms the subscription.
		/// </summary>
		public static Task SubscribeAsync(string topic) { lock (Topics) Topics.Add(topic); return Task.CompletedTask; }

		// Test hooks: what the service would push to the device.
		public static void DeliverToken(string token) => FirebaseMainThread.Post(() => TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token)));
		public static void DeliverMessage(FirebaseMessage message) => FirebaseMainThread.Post(() => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message)));
	}
}
