/*
 * Kinds of event messages shown in chat, numbered from 0 in declaration order.
 */
namespace UI.Systems.Social.Chat
{
	internal enum EventMessageType
	{
		ComeOnline,
		Welcome,
		NewLook,
		CapsuleFlowersBloomed,
		CapsuleFlowersWilted,
		CapsuleFlowersBloomWarning,
   }
}
