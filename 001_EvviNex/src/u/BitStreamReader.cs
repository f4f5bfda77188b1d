/*
 * Decodes values from a fixed 128-byte bit buffer in the formats BitStreamWriter produces: raw
 * bits, zig-zag signed integers, packed integers, fixed-point fractions, and position, rotation
 * and angle values built on them. Each value is assembled one ReadBit at a time, low bit first, so
 * reads must follow the writer's order and bit widths exactly.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Mathematics;

namespace u {
	public unsafe partial struct BitStreamReader {
		readonly int _capacity;
		const int maxCapacity = 128;
		int _head;
		fixed byte _buffer[maxCapacity];

		public bool isUsedUp => (_head + 7) >> 3 == _capacity;

		public uint ReadUInt(int bitCount = 32) {
			uint data = 0;
			for (var i = 0; i < bitCount; i++) data |= ((uint)ReadBit()) << i;
			return data;
		}

		public int ReadInt(int bitCount = 32) {
			int data = 0;
			for (var i = 0; i < bitCount; i++) data |= ReadBit() << i;
			return DecodeZigZag((uint)data);
		}

		/// <summary>
		/// Mirrors WritePackedInt: a flag bit precedes each of up to four bytes, and a clear flag
		/// ends the value early; e.g. 5 is zig-zag 10, stored as 1, 00001010, 0, while a lone 0 bit
		/// decodes to 0.
		/// </summary>
		public int ReadPackedInt() {
			if (!ReadBool()) return 0;
			uint data = ReadUInt(8);
			for (int i = 1; i < 4; ++i) {
				if (!ReadBool()) break;

				data |= ReadUInt(8) << (i*8);
			}
			return DecodeZigZag(data);
		}

		public ulong ReadULong(int bitCount = 64) {
			ulong data = 0;
			for (var i = 0; i < bitCount; i++) data |= ((ulong)ReadBit()) << i;
			return data;
		}

		/// <summary>signed normalized fixed pt value reader in [-1,1]</summary>
		public float ReadNormalized(int fracbits) => ((float)(ReadInt(fracbits + 1))) / ((1 << fracbits) - 1);
		/// <summary>unsigned normalized fixed pt value reader in [0,1]</summary>
		public float ReadUNormalized(int fracbits) => ((float)(ReadUInt(fracbits))) / ((1 << fracbits) - 1);

		/// <summary>signed fixed pt value reader</summary>
		public float ReadFraction(int wholeBits, int fracbits){
			int length = wholeBits + fracbits + 1;
			// Reads wholeBits+fracbits+1 zig-zag bits; for a position (9 whole, 7 frac) that is 17
			// bits, and a raw 192 becomes 192/128 = 1.5.
			float part = ReadInt(length);
			if(fracbits > 0)	part /= (1 << fracbits);
			else				part *= (1 << -fracbits);
			return part;
		}
		/// <summary>unsigned fixed pt value reader</summary>
		public float ReadUFraction(int wholeBits, int fracbits){
			int length = wholeBits + fracbits;
			float part = ReadUInt(length);
			if(fracbits > 0)	part /= (uint)(1 << fracbits);
			else				part *= (uint)(1 << -fracbits);
			return part;
		}

		public float ReadEulerAngle() => ReadUNormalized(8)*359f;

		public Vector3 ReadPosition() {
			return new Vector3 {
				x = ReadFraction( BitStreamWriter.positionWholeBits, BitStreamWriter.positionFracBits ),
				y = ReadFraction( BitStreamWriter.positionWholeBits, BitStreamWriter.positionFracBits ),
				z = ReadFraction( BitStreamWriter.positionWholeBits, BitStreamWriter.positionFracBits )
			};
		}

		public Quaternion ReadRotation() {
			var r = new Quaternion {
				x = ReadNormalized( BitStreamWriter.quaternionFracBits ),
				y = ReadNormalized( BitStreamWriter.quaternionFracBits ),
				z = ReadNormalized( BitStreamWriter.quaternionFracBits )
			};
			// w is not transmitted; it is rebuilt as the non-negative root of one minus the other
			// squares, and Max absorbs rounding that pushes that sum above 1.
			r.w = Mathf.Sqrt( Mathf.Max( 0, 1f - (r.x*r.x+r.y*r.y+r.z*r.z) ) );
			return r;
		}

		public bool ReadBool() => ReadBit()==1;

		public static int DecodeZigZag(uint value) {
			// Even codes map to non-negative values and odd codes to negative ones, e.g. 4 to 2
			// and 3 to -2.
			return (int)(value >> 1) ^ (-(int)(value & 1));
		}

		public void AssertUsedUp() {
			Debug.Assert(isUsedUp, "BitStreamReader: data left unread");
		}
	}
}
