/*
 * Reads and builds a table holding two string vectors, dyes in slot 0 and variants in slot 1. To
 * build one, create each string and pack the strings with CreateDyesVector or
 * CreateVariantsVector. Then pass the vector offsets to CreatePlayerVariantIDsList or to the
 * Start, Add and End calls. Both vectors must be finished before the table starts, because the
 * builder cannot nest objects.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct PlayerVariantIDsList : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerVariantIDsList GetRootAsPlayerVariantIDsList(ByteBuffer _bb) { return GetRootAsPlayerVariantIDsList(_bb, new PlayerVariantIDsList()); }
  public static PlayerVariantIDsList GetRootAsPlayerVariantIDsList(ByteBuffer _bb, PlayerVariantIDsList obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerVariantIDsList __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each element is a 4-byte offset to a string, so element j sits at vector start + j*4. j should
  /// stay below DyesLength, and an absent vector gives null.
  /// </summary>
  public string Dyes(int j) { int o = __p.__offset(4); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int DyesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public string Variants(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int VariantsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<PlayerVariantIDsList> CreatePlayerVariantIDsList(FlatBufferBuilder builder,
      VectorOffset dyesOffset = default(VectorOffset),
      VectorOffset variantsOffset = default(VectorOffset)) {
    builder.StartObject(2);
    // Variants is added before dyes, but the slot numbers, not the add order, decide which
    // accessor finds each vector.
    PlayerVariantIDsList.AddVariants(builder, variantsOffset);
    PlayerVariantIDsList.AddDyes(builder, dyesOffset);
    return PlayerVariantIDsList.EndPlayerVariantIDsList(builder);
  }

  public static void StartPlayerVariantIDsList(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddDyes(FlatBufferBuilder builder, VectorOffset dyesOffset) { builder.AddOffset(0, dyesOffset.Value, 0); }
  /// <summary>
  /// The builder writes back to front, so looping from the last element keeps data in its original
  /// order, and Dyes(0) reads data[0]; elements are 4 bytes, aligned to 4.
  /// </summary>
  public static VectorOffset CreateDyesVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartDyesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddVariants(FlatBufferBuilder builder, VectorOffset variantsOffset) { builder.AddOffset(1, variantsOffset.Value, 0); }
  public static VectorOffset CreateVariantsVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartVariantsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<PlayerVariantIDsList> EndPlayerVariantIDsList(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayerVariantIDsList>(o);
  }
};


}
