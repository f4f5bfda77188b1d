using System.Runtime.InteropServices;

namespace u
{
    /// <summary>
    /// NOTE: THIS IS THE ONLY IN THE PROJECT!! && IT IS ALLOWED
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct FloatIntUnion
    {
        /// <summary>
        /// floatValue and intValue share the same four bytes. Writing one and reading the other
        /// gives the raw IEEE 754 bit pattern, with no numeric conversion.
        /// </summary>
        [FieldOffset(0)]
        public float floatValue;
        [FieldOffset(0)]
        public uint intValue;
    }

    /// <summary>
    /// NOTE: THIS IS THE ONLY IN THE PROJECT!! && IT IS ALLOWED
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct Scores
    {
        /// <summary>
        /// points overlays the bytes of data. Which byte is points[0] depends on the machine's byte
        /// order.
        /// </summary>
        [FieldOffset(0)]
        public fixed byte points[4];
        /// <summary>
        /// A fixed buffer needs an unsafe context to index, and the project must allow unsafe code.
        /// </summary>
        [FieldOffset(0)]
        public int data;

        /// <summary>Points of team i (0..3).</summary>
        public byte this[int i]
        {
            get => points[i];
            set => points[i] = value;
        }
    }
}
