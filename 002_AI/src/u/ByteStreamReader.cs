/*
 * Reads advance one shared cursor through Take, so values must be read in the order they were
 * written; reading past the end throws EndOfStreamException without moving the cursor.
 */
namespace u {

using System;
using System.IO;
using System.Text;

/// <summary>
/// Reads the little-endian values a BinaryWriter wrote (level archives) from a byte array;
/// strings carry BinaryWriter's 7-bit encoded length prefix.
/// </summary>
public class ByteStreamReader {
	private readonly byte[] data;
	private int pos;

	public ByteStreamReader (byte[] bytes) { data = bytes; }

	public int Position => pos;

	private int Take (int n) {
		if (pos + n > data.Length) throw new EndOfStreamException();
		var p = pos;
		pos += n;
		return p;
	}

	public byte ReadByte () => data[Take(1)];
	public sbyte ReadS8 () => (sbyte)data[Take(1)];
	public sbyte ReadSByte () => ReadS8();
	public short ReadS16 () => BitConverter.ToInt16(data, Take(2));
	public short ReadInt16 () => ReadS16();
	public ushort ReadU16 () => BitConverter.ToUInt16(data, Take(2));
	public ushort ReadUInt16 () => ReadU16();
	public int ReadS32 () => BitConverter.ToInt32(data, Take(4));
	public int ReadInt32 () => ReadS32();

	public string ReadString () {
		// Length prefix: 7 bits per byte, low group first, continuing while the top bit is set;
		// bytes 0x96 0x01 give 22 + 128 = 150.
		int len = 0, shift = 0;
		byte b;
		do {
			b = ReadByte();
			len |= (b & 0x7f) << shift;
			shift += 7;
		} while ((b & 0x80) != 0);
		// The prefix counts UTF-8 bytes, not characters.
		return Encoding.UTF8.GetString(data, Take(len), len);
	}
}

}
