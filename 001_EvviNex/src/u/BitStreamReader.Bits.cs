namespace u {
	/// <summary>Bit storage of the reader: bit i of the stream is bit (i % 8) of byte i / 8.</summary>
	public unsafe partial struct BitStreamReader {
		public BitStreamReader(byte[] data) {
			if (data == null)
				throw new System.ArgumentNullException(nameof(data));
			if (data.Length > maxCapacity)
				throw new System.ArgumentException("BitStreamReader holds at most " + maxCapacity + " bytes", nameof(data));
			_capacity = data.Length;
			_head = 0;
			for (int i = 0; i < data.Length; i++)
				_buffer[i] = data[i];
		}

		public int ReadBit() {
			if (_head >= _capacity * 8)
				throw new System.InvalidOperationException("BitStreamReader read past its " + _capacity + " bytes");
			int bit = _buffer[_head >> 3] >> (_head & 7) & 1;
			_head++;
			return bit;
		}
	}
}
