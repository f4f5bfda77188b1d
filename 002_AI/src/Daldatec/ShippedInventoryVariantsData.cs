using FlatBuffers;

namespace Daldatec
{
using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct Variant : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Variant GetRootAsVariant(ByteBuffer _bb) { return GetRootAsVariant(_bb, new Variant()); }
  public static Variant GetRootAsVariant(ByteBuffer _bb, Variant obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Variant __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Id { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetIdBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public string Trait { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetTraitBytes() { return __p.__vector_as_span(6); }
#else
  public ArraySegment<byte>? GetTraitBytes() { return __p.__vector_as_arraysegment(6); }
#endif
  public String? Unlock { get { int o = __p.__offset(8); return o != 0 ? (String?)(new String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Int64? PrimaryDye { get { int o = __p.__offset(10); return o != 0 ? (Int64?)(new Int64()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Int64? TeamDye { get { int o = __p.__offset(12); return o != 0 ? (Int64?)(new Int64()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public String? Icon { get { int o = __p.__offset(14); return o != 0 ? (String?)(new String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public string Meta { get { int o = __p.__offset(16); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetMetaBytes() { return __p.__vector_as_span(16); }
#else
  public ArraySegment<byte>? GetMetaBytes() { return __p.__vector_as_arraysegment(16); }
#endif
  public Int? FfUnlock { get { int o = __p.__offset(18); return o != 0 ? (Int?)(new Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Int? FfGrant { get { int o = __p.__offset(20); return o != 0 ? (Int?)(new Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  public static Offset<Daldatec.Variant> CreateVariant(FlatBufferBuilder builder,
      StringOffset idOffset = default(StringOffset),
      StringOffset traitOffset = default(StringOffset),
      Offset<Daldatec.String> unlockOffset = default(Offset<Daldatec.String>),
      Offset<Daldatec.Int64> primary_dyeOffset = default(Offset<Daldatec.Int64>),
      Offset<Daldatec.Int64> team_dyeOffset = default(Offset<Daldatec.Int64>),
      Offset<Daldatec.String> iconOffset = default(Offset<Daldatec.String>),
      StringOffset metaOffset = default(StringOffset),
      Offset<Daldatec.Int> ff_unlockOffset = default(Offset<Daldatec.Int>),
      Offset<Daldatec.Int> ff_grantOffset = default(Offset<Daldatec.Int>)) {
    builder.StartObject(9);
    Variant.AddFfGrant(builder, ff_grantOffset);
    Variant.AddFfUnlock(builder, ff_unlockOffset);
    Variant.AddMeta(builder, metaOffset);
    Variant.AddIcon(builder, iconOffset);
    Variant.AddTeamDye(builder, team_dyeOffset);
    Variant.AddPrimaryDye(builder, primary_dyeOffset);
    Variant.AddUnlock(builder, unlockOffset);
    Variant.AddTrait(builder, traitOffset);
    Variant.AddId(builder, idOffset);
    return Variant.EndVariant(builder);
  }

  public static void StartVariant(FlatBufferBuilder builder) { builder.StartObject(9); }
  public static void AddId(FlatBufferBuilder builder, StringOffset idOffset) { builder.AddOffset(0, idOffset.Value, 0); }
  public static void AddTrait(FlatBufferBuilder builder, StringOffset traitOffset) { builder.AddOffset(1, traitOffset.Value, 0); }
  public static void AddUnlock(FlatBufferBuilder builder, Offset<Daldatec.String> unlockOffset) { builder.AddOffset(2, unlockOffset.Value, 0); }
  public static void AddPrimaryDye(FlatBufferBuilder builder, Offset<Daldatec.Int64> primaryDyeOffset) { builder.AddOffset(3, primaryDyeOffset.Value, 0); }
  public static void AddTeamDye(FlatBufferBuilder builder, Offset<Daldatec.Int64> teamDyeOffset) { builder.AddOffset(4, teamDyeOffset.Value, 0); }
  public static void AddIcon(FlatBufferBuilder builder, Offset<Daldatec.String> iconOffset) { builder.AddOffset(5, iconOffset.Value, 0); }
  public static void AddMeta(FlatBufferBuilder builder, StringOffset metaOffset) { builder.AddOffset(6, metaOffset.Value, 0); }
  public static void AddFfUnlock(FlatBufferBuilder builder, Offset<Daldatec.Int> ffUnlockOffset) { builder.AddOffset(7, ffUnlockOffset.Value, 0); }
  public static void AddFfGrant(FlatBufferBuilder builder, Offset<Daldatec.Int> ffGrantOffset) { builder.AddOffset(8, ffGrantOffset.Value, 0); }
  public static Offset<Daldatec.Variant> EndVariant(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Daldatec.Variant>(o);
  }
}

public struct Variants : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Variants GetRootAsVariants(ByteBuffer _bb) { return GetRootAsVariants(_bb, new Variants()); }
  public static Variants GetRootAsVariants(ByteBuffer _bb, Variants obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Variants __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public Variant? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Variant?)(new Variant()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Daldatec.Variants> CreateVariants(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Variants.AddRecords(builder, recordsOffset);
    return Variants.EndVariants(builder);
  }

  public static void StartVariants(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Daldatec.Variant>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Daldatec.Variants> EndVariants(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Daldatec.Variants>(o);
  }
}
}
