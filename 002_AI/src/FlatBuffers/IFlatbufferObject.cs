/*
 * Holds a buffer and position pair, and declares the contract for objects initialized from a
 * position in a ByteBuffer.
 */
namespace FlatBuffers
{
    public struct Struct
    {
        public int bb_pos;
        public ByteBuffer bb;
    }

    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
        ByteBuffer ByteBuffer { get; }
    }
}
