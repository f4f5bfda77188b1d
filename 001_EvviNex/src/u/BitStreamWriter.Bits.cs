namespace u {
	/// <summary>Bit storage of the writer: bit i of the stream is bit (i % 32) of word i / 32.</summary>
	public unsafe partial struct BitStreamWriter {
		public void WriteBit(int bit) {
			if (_head >= _capacity * 8)
				throw new System.InvalidOperationException("BitStreamWriter is full (" + _capacity + " bytes)");
			cache |= (uint)(bit & 1) << (_head & 31);
			_head++;
			if ((_head & 31) == 0) {
				_buffer[(_head >> 5) - 1] = cache;
				cache = 0;
			}
		}

		/// <summary>The bytes written so far, little-endian, GetByteLength() long.</summary>
		public byte[] GetBuffer() {
			var bytes = new byte[GetByteLength()];
			for (int i = 0; i < bytes.Length; i++) {
				int word = i >> 2;
				uint w = word < _head >> 5 ? _buffer[word] : cache;
				bytes[i] = (byte)(w >> ((i & 3) * 8));
			}
			return bytes;
		}
	}
}
