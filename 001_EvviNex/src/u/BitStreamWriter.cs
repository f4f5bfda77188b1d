/*
 * Encodes values bit by bit into a fixed 128-byte buffer (32 uints) as the counterpart of
 * BitStreamReader, and both sides must agree on call order and on the position and quaternion
 * bit-width constants declared here. Signed values go through zig-zag, so small magnitudes of
 * either sign need few significant bits. Floats are scaled to fixed point, rounded half away from
 * zero and clamped to the field's range before writing.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Mathematics;

namespace u {
	public unsafe partial struct BitStreamWriter {
		const int _capacity = 128;
		int _head;
		fixed uint _buffer[_capacity / 4];
		uint cache;
		internal const int positionFracBits = 7;
		internal const int positionWholeBits = 9;
		internal const int quaternionFracBits = 9;
		internal const int eulerAngleBits = 8;

		public void WriteInt(int data, int bitCount = 32) {
			data = (int)EncodeZigZag(data);
			for (var i = 0; i < bitCount; i++) WriteBit(data >> i & 1);
		}

		/// <summary>
		/// Writes at most four flagged bytes and emits a clear flag as soon as the remaining bits
		/// are zero; a value that fills all four bytes gets no closing flag, which matches the
		/// reader's four-byte limit.
		/// </summary>
		public void WritePackedInt(int _v) {
			uint v = EncodeZigZag(_v);
			for (var i = 0; i < 4; i++) {
				if (v==0) {
					WriteBool(false);
					break;
				}
				WriteBool(true);
				WriteUInt(v & 0xff, 8);
				v >>= 8;
			}
		}

		public void WriteUInt(uint data, int bitCount = 32) {
			for (int i=0; i<bitCount; i++) WriteBit((int)(data >> i & 1));
		}

		public void WriteULong(ulong data, int bitCount = 64) {
			for (int i=0; i<bitCount; i++) WriteBit((int)(data >> i & 1));
		}

		static int RoundToInt(float t) {
			float round = 0.5f;
			// away from zero
			return t >= 0 ? ((int)(t + round)) : (-(int)(round - t));
		}

		static uint RoundToUInt(float t) {
			float round = 0.5f;
			return (uint)(t + round);
		}

		/// signed fixed pt value writer
		public void WriteFraction(float data, int wholeBits, int fracbits){
			int length = wholeBits + fracbits + 1;
			var v = RoundToInt( fracbits < 0 ? data / (1 << -fracbits) : data * (1 << fracbits) );

			// Clamps to the signed range of length bits; for positions that is -65536..65535,
			// about -512 to 511.99 units after the 1/128 scale.
			int xmax = (1 << (length - 1)) - 1;
			int xmin = -(1 << (length - 1));
			if (v > xmax) v = xmax;
			if (v < xmin) v = xmin;
			WriteInt(v, length);
		}
		
		/// normalized fixed pt value writer in [-1,1]
		public void WriteNormalized(float data, int fracbits){
			int length = fracbits + 1;
			// Scales by 2^fracbits-1, so ±1 maps to ±511 for quaternions; the lower clamp is -511
			// rather than -512, which keeps the range symmetric.
			var v = RoundToInt(data * ((1 << fracbits)-1));

			int xmax = (1 << (length - 1)) - 1;
			int xmin = -(1 << (length - 1)) + 1;
			if (v > xmax) v = xmax;
			if (v < xmin) v = xmin;
			WriteInt(v,length);
		}

		/// <summary>unsigned fixed pt value writer</summary>
		public void WriteUFraction(float data, int wholeBits, int fracbits){
			int length = wholeBits + fracbits;
			var v = (uint)( RoundToInt( fracbits < 0 ? data / (1 << -fracbits) : data * (1 << fracbits) ) );

			uint xmax = (1u << length) - 1u;
			if (v > xmax) v = xmax;
			WriteUInt(v, length);
		}
		
		/// unsigned normalized fixed pt value writer in [0,1]
		public void WriteUNormalized(float data, int fracbits){
			int length = fracbits;
			var v = (uint)RoundToInt(data * ((1 << fracbits)-1));

			uint xmax = (1u << length) - 1u;
			if (v > xmax) v = xmax;
			WriteUInt(v,length);
		}

		public void WritePosition(Vector3 c){
			WriteFraction(c.x, positionWholeBits, positionFracBits);
			WriteFraction(c.y, positionWholeBits, positionFracBits);
			WriteFraction(c.z, positionWholeBits, positionFracBits);
		}

		public void WriteRotation(Quaternion q){
			// q and -q represent the same rotation; w is not written and is restored as positive
			if(q.w < 0){
				q.x = -q.x;
				q.y = -q.y;
				q.z = -q.z;
			}
			WriteNormalized(q.x, quaternionFracBits);
			WriteNormalized(q.y, quaternionFracBits);
			WriteNormalized(q.z, quaternionFracBits);
		}

		public void WriteEulerAngle(float r){
			// Negative angles are shifted into 0..360 and then divided by 359 before 8-bit
			// scaling, e.g. 90 gives 90/359*255 ≈ 63.9, rounded to 64.
			if(r<0) r += 360f;
			WriteUNormalized(r/359f, eulerAngleBits);
		}

		public void WriteBool(bool data) => WriteBit( data ? 1 : 0 );

		public int GetBitLength() => _head;
		/// <summary>
		/// Rounds up to whole bytes, e.g. 17 bits gives 3.
		/// </summary>
		public int GetByteLength() => (_head+7)>>3;

		public static uint EncodeZigZag(int value) {
			// value >> 31 is all ones for negatives, so -2 maps to (-4)^-1 = 3 and 2 maps to 4.
			return (uint)((value << 1) ^ (value >> 31));
		}
	}
}
