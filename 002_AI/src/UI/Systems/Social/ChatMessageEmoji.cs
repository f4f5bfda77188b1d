/*
 * Int codes for the emoji a chat message can carry, starting from Smile at 0.
 */
namespace UI.Systems.Social
{
	public enum ChatMessageEmoji : int
	{
		Smile,
		Hehe,
		Ohno,
		Love,
		Thumbsup,
		Wave
	}
}
