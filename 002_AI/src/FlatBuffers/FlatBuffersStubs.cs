namespace FlatBuffers {
    /// <summary>
    /// Base type for FlatBuffers offsets
    /// </summary>
    public struct Offset<T> where T : struct {
        /// <summary>
        /// The payload is only the int passed in; the type parameter tags which table it belongs
        /// to.
        /// </summary>
        public int Value;
        
        public Offset(int value) {
            Value = value;
        }
    }
    
    /// <summary>
    /// FlatBuffers string offset
    /// </summary>
    public struct StringOffset {
        /// <summary>
        /// The struct holds only the int it is given.
        /// </summary>
        public int Value;
        
        public StringOffset(int value) {
            Value = value;
        }
    }

    /// <summary>
    /// FlatBuffers vector offset
    /// </summary>
    public struct VectorOffset {
        /// <summary>
        /// The struct holds only the int it is given.
        /// </summary>
        public int Value;
        
        public VectorOffset(int value) {
            Value = value;
        }
    }
}
