// Stand-in for the FlatBuffers runtime: Table, a table view at bb_pos inside bb; hands on to Google.FlatBuffers.
using System;
using G = Google.FlatBuffers;

namespace FlatBuffers
{
	public struct Table
	{
		public int bb_pos;
		public ByteBuffer bb;

		G.Table Inner { get { return new G.Table(bb_pos, bb.g); } }

		public int __offset(int vtableOffset) { return Inner.__offset(vtableOffset); }
		public int __indirect(int offset) { return Inner.__indirect(offset); }
		public string __string(int offset) { return Inner.__string(offset); }
		public int __vector_len(int offset) { return Inner.__vector_len(offset); }
		public int __vector(int offset) { return Inner.__vector(offset); }
		public ArraySegment<byte>? __vector_as_arraysegment(int offset) { return Inner.__vector_as_arraysegment(offset); }

		// A union member is a table reached through the offset stored in the field.
		public TTable __union<TTable>(int offset) where TTable : struct, IFlatbufferObject
		{
			TTable t = new TTable();
			t.__init(__indirect(offset), bb);
			return t;
		}
	}
}
