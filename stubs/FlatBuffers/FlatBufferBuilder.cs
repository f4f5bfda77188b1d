// Stand-in for the FlatBuffers runtime: FlatBufferBuilder, writing tables back to front; hands on to Google.FlatBuffers.
using G = Google.FlatBuffers;

namespace FlatBuffers
{
	/// <summary>
	/// Offers only this subset of the FlatBuffers C# builder; members such as Offset, DataBuffer,
	/// ForceDefaults and Clear, which the runtime's builder has, are missing here.
	/// </summary>
	public class FlatBufferBuilder
	{
		readonly G.FlatBufferBuilder g;

		public FlatBufferBuilder(int initialSize) { g = new G.FlatBufferBuilder(initialSize); }

		public void StartObject(int numfields) { g.StartTable(numfields); }
		public int EndObject() { return g.EndTable(); }

		public void AddBool(int o, bool x, bool d) { g.AddBool(o, x, d); }
		public void AddByte(int o, byte x, byte d) { g.AddByte(o, x, d); }
		public void AddShort(int o, short x, int d) { g.AddShort(o, x, d); }
		public void AddInt(int o, int x, int d) { g.AddInt(o, x, d); }
		public void AddUint(int o, uint x, uint d) { g.AddUint(o, x, d); }
		public void AddLong(int o, long x, long d) { g.AddLong(o, x, d); }
		public void AddUlong(int o, ulong x, ulong d) { g.AddUlong(o, x, d); }
		public void AddFloat(int o, float x, double d) { g.AddFloat(o, x, d); }
		public void AddDouble(int o, double x, double d) { g.AddDouble(o, x, d); }
		public void AddOffset(int o, int x, int d) { g.AddOffset(o, x, d); }

		public void AddInt(int x) { g.AddInt(x); }
		public void AddLong(long x) { g.AddLong(x); }
		public void AddUlong(ulong x) { g.AddUlong(x); }
		public void AddOffset(int off) { g.AddOffset(off); }

		public void StartVector(int elemSize, int count, int alignment) { g.StartVector(elemSize, count, alignment); }
		public VectorOffset EndVector() { return new VectorOffset(g.EndVector().Value); }
		public StringOffset CreateString(string s) { return new StringOffset(s == null ? 0 : g.CreateString(s).Value); }

		public void Finish(int rootTable) { g.Finish(rootTable); }
		public byte[] SizedByteArray() { return g.SizedByteArray(); }
	}
}
