namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct ModerationFlagTarget : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ModerationFlagTarget GetRootAsModerationFlagTarget(ByteBuffer _bb) { return GetRootAsModerationFlagTarget(_bb, new ModerationFlagTarget()); }
  public static ModerationFlagTarget GetRootAsModerationFlagTarget(ByteBuffer _bb, ModerationFlagTarget obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ModerationFlagTarget __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public Daldatec.Int64? Pkey { get { int o = __p.__offset(4); return o != 0 ? (Daldatec.Int64?)(new Daldatec.Int64()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Daldatec.String? Field { get { int o = __p.__offset(6); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public string Values { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetValuesBytes() { return __p.__vector_as_span(8); }
#else
  public ArraySegment<byte>? GetValuesBytes() { return __p.__vector_as_arraysegment(8); }
#endif
  public Daldatec.String? Name { get { int o = __p.__offset(10); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public static Offset<ModerationFlagTarget> CreateModerationFlagTarget(FlatBufferBuilder builder, Offset<Daldatec.Int64> pkeyOffset = default(Offset<Daldatec.Int64>), Offset<Daldatec.String> fieldOffset = default(Offset<Daldatec.String>), StringOffset valuesOffset = default(StringOffset), Offset<Daldatec.String> nameOffset = default(Offset<Daldatec.String>)) {
    builder.StartObject(4);
    ModerationFlagTarget.AddName(builder, nameOffset);
    ModerationFlagTarget.AddValues(builder, valuesOffset);
    ModerationFlagTarget.AddField(builder, fieldOffset);
    ModerationFlagTarget.AddPkey(builder, pkeyOffset);
    return ModerationFlagTarget.EndModerationFlagTarget(builder);
  }

  public static void StartModerationFlagTarget(FlatBufferBuilder builder) { builder.StartObject(4); }
  public static void AddPkey(FlatBufferBuilder builder, Offset<Daldatec.Int64> pkeyOffset) { builder.AddOffset(0, pkeyOffset.Value, 0); }
  public static void AddField(FlatBufferBuilder builder, Offset<Daldatec.String> fieldOffset) { builder.AddOffset(1, fieldOffset.Value, 0); }
  public static void AddValues(FlatBufferBuilder builder, StringOffset valuesOffset) { builder.AddOffset(2, valuesOffset.Value, 0); }
  public static void AddName(FlatBufferBuilder builder, Offset<Daldatec.String> nameOffset) { builder.AddOffset(3, nameOffset.Value, 0); }
  public static Offset<ModerationFlagTarget> EndModerationFlagTarget(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ModerationFlagTarget>(o);
  }
}


}
