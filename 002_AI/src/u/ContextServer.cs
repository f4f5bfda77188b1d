/*
 * Serializes client requests as FlatBuffers and sends them through SocketManager, storing each
 * optional response callback in inFlight under a fresh tag. globalMessageHandlers holds listeners
 * added and removed through the register methods.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using Daldatec;
using Request = Daldatec.Request;

namespace u
{
	public static class ContextServer
	{
		public static SortedDictionary<short, Action<ServerResponse>> inFlight = new SortedDictionary<short, Action<ServerResponse>>();
		public static List<Action<ServerResponse>> globalMessageHandlers = new List<Action<ServerResponse>>();

		internal static short tagId;

		public static void SendRequest<T>(Func<FlatBufferBuilder, Offset<T>> createMessage, Action<ServerResponse> responseHandler = null)
			where T : struct
		{
			var builder = new FlatBufferBuilder(512);
			// Tag 0 marks a request with no callback, so nothing is stored in inFlight.
			short tagId = 0;
			if (null != responseHandler)
			{
				tagId = ++ContextServer.tagId;
				inFlight[tagId] = responseHandler;
			}

			// Enum.Parse throws if T's name, such as Message, matches no Request member.
			string messageTypeName = typeof(T).Name;
			builder.Finish(
				ClientRequest.CreateClientRequest(
						builder, tagId,
						(Request) Enum.Parse(typeof(Request), messageTypeName),
						createMessage.Invoke(builder).Value
					).Value
				);
			SocketManager.Send(builder.SizedByteArray());
		}

		public static void RegisterGlobalMessageHandler(Action<ServerResponse> action)
		{
			globalMessageHandlers.Add(action);
		}

		public static void UnregisterGlobalMessageHandler(Action<ServerResponse> action)
		{
			globalMessageHandlers.Remove(action);
		}

		public static void SendRequestMessageTest(string message, uint ugid, Action<ServerResponse> responseHandler = null)
		{
			SendRequest<Message>((builder) => Message.CreateMessage(builder, ugid, builder.CreateString(message)), responseHandler);
			// Both requests share one handler, but each gets its own tag, such as 1 and 2 on the
			// first call.
			SendRequest<PlayerMetric>((builder) => PlayerMetric.CreatePlayerMetric(builder, ugid, 25, 1, default(VectorOffset)), responseHandler);
		}
	}
}
