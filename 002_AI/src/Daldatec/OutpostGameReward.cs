namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct OutpostGameReward : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static OutpostGameReward GetRootAsOutpostGameReward(ByteBuffer _bb) { return GetRootAsOutpostGameReward(_bb, new OutpostGameReward()); }
  public static OutpostGameReward GetRootAsOutpostGameReward(ByteBuffer _bb, OutpostGameReward obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public OutpostGameReward __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Outpost { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetOutpostBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetOutpostBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public string Metric { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetMetricBytes() { return __p.__vector_as_span(6); }
#else
  public ArraySegment<byte>? GetMetricBytes() { return __p.__vector_as_arraysegment(6); }
#endif
  public int Tier { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public double Goal { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetDouble(o + __p.bb_pos) : (double)0.0; } }
  public Int? Xp { get { int o = __p.__offset(12); return o != 0 ? (Int?)(new Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Int? Credit { get { int o = __p.__offset(14); return o != 0 ? (Int?)(new Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Int? Pip { get { int o = __p.__offset(16); return o != 0 ? (Int?)(new Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public ulong Rewards(int j) { int o = __p.__offset(18); return o != 0 ? __p.bb.GetUlong(__p.__vector(o) + j * 8) : (ulong)0; }
  public int RewardsLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<ulong> GetRewardsBytes() { return global::System.Runtime.InteropServices.MemoryMarshal.Cast<byte, ulong>(__p.__vector_as_span(18)); }
#else
  public ArraySegment<byte>? GetRewardsBytes() { return __p.__vector_as_arraysegment(18); }
#endif
  public static Offset<OutpostGameReward> CreateOutpostGameReward(FlatBufferBuilder builder,
      StringOffset outpostOffset = default(StringOffset),
      StringOffset metricOffset = default(StringOffset),
      int tier = 0,
      double goal = 0.0,
      Offset<Daldatec.Int> xpOffset = default(Offset<Daldatec.Int>),
      Offset<Daldatec.Int> creditOffset = default(Offset<Daldatec.Int>),
      Offset<Daldatec.Int> pipOffset = default(Offset<Daldatec.Int>),
      VectorOffset rewardsOffset = default(VectorOffset)) {
    builder.StartObject(8);
    OutpostGameReward.AddGoal(builder, goal);
    OutpostGameReward.AddRewards(builder, rewardsOffset);
    OutpostGameReward.AddPip(builder, pipOffset);
    OutpostGameReward.AddCredit(builder, creditOffset);
    OutpostGameReward.AddXp(builder, xpOffset);
    OutpostGameReward.AddTier(builder, tier);
    OutpostGameReward.AddMetric(builder, metricOffset);
    OutpostGameReward.AddOutpost(builder, outpostOffset);
    return OutpostGameReward.EndOutpostGameReward(builder);
  }

  public static void StartOutpostGameReward(FlatBufferBuilder builder) { builder.StartObject(8); }
  public static void AddOutpost(FlatBufferBuilder builder, StringOffset outpostOffset) { builder.AddOffset(0, outpostOffset.Value, 0); }
  public static void AddMetric(FlatBufferBuilder builder, StringOffset metricOffset) { builder.AddOffset(1, metricOffset.Value, 0); }
  public static void AddTier(FlatBufferBuilder builder, int tier) { builder.AddInt(2, tier, 0); }
  public static void AddGoal(FlatBufferBuilder builder, double goal) { builder.AddDouble(3, goal, 0.0); }
  public static void AddXp(FlatBufferBuilder builder, Offset<Daldatec.Int> xpOffset) { builder.AddOffset(4, xpOffset.Value, 0); }
  public static void AddCredit(FlatBufferBuilder builder, Offset<Daldatec.Int> creditOffset) { builder.AddOffset(5, creditOffset.Value, 0); }
  public static void AddPip(FlatBufferBuilder builder, Offset<Daldatec.Int> pipOffset) { builder.AddOffset(6, pipOffset.Value, 0); }
  public static void AddRewards(FlatBufferBuilder builder, VectorOffset rewardsOffset) { builder.AddOffset(7, rewardsOffset.Value, 0); }
  public static VectorOffset CreateRewardsVector(FlatBufferBuilder builder, ulong[] data) { builder.StartVector(8, data.Length, 8); for (int i = data.Length - 1; i >= 0; i--) builder.AddUlong(data[i]); return builder.EndVector(); }
  public static void StartRewardsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 8); }
  public static Offset<OutpostGameReward> EndOutpostGameReward(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<OutpostGameReward>(o);
  }
}


}
