/*
 * Byte lengths of a FlatBuffers file identifier and of a size prefix, four each.
 */
namespace FlatBuffers
{
	public static class FlatBufferConstants
	{
		public const int FileIdentifierLength = 4;
		public const int SizePrefixLength = 4;
	}
}
