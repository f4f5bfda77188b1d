/*
 * Signed-byte codes for the context locations, from Client at 0 to Match at 4.
 */
namespace Daldatec
{
	public enum ContextLocation : sbyte
	{
		Client = 0,
		Home,
		Overmap,
		Commons,
		Match
	}
}
