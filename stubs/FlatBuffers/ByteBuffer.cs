// Stand-in for the FlatBuffers runtime: ByteBuffer, the little-endian byte view tables read from; hands on to Google.FlatBuffers.
using G = Google.FlatBuffers;

namespace FlatBuffers
{
	public class ByteBuffer
	{
		internal readonly G.ByteBuffer g;

		public ByteBuffer(byte[] buffer) { g = new G.ByteBuffer(buffer); }

		public int Position { get { return g.Position; } }

		public byte Get(int index) { return g.Get(index); }
		public short GetShort(int index) { return g.GetShort(index); }
		public int GetInt(int index) { return g.GetInt(index); }
		public uint GetUint(int index) { return g.GetUint(index); }
		public long GetLong(int index) { return g.GetLong(index); }
		public ulong GetUlong(int index) { return g.GetUlong(index); }
		public float GetFloat(int index) { return g.GetFloat(index); }
		public double GetDouble(int index) { return g.GetDouble(index); }
	}
}
