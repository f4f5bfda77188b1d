namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct DailyTrack : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static DailyTrack GetRootAsDailyTrack(ByteBuffer _bb) { return GetRootAsDailyTrack(_bb, new DailyTrack()); }
  public static DailyTrack GetRootAsDailyTrack(ByteBuffer _bb, DailyTrack obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public DailyTrack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public string Rewards { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public long Next(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(__p.__vector(o) + j * 8) : (long)0; }
  public int NextLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  public Daldatec.Int? Position { get { int o = __p.__offset(10); return o != 0 ? (Daldatec.Int?)(new Daldatec.Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Daldatec.Int? DaysSince { get { int o = __p.__offset(12); return o != 0 ? (Daldatec.Int?)(new Daldatec.Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public string AdReward { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

  public static Offset<DailyTrack> CreateDailyTrack(FlatBufferBuilder builder,
      ulong id = 0,
      StringOffset rewardsOffset = default(StringOffset),
      VectorOffset nextOffset = default(VectorOffset),
      Offset<Daldatec.Int> positionOffset = default(Offset<Daldatec.Int>),
      Offset<Daldatec.Int> days_sinceOffset = default(Offset<Daldatec.Int>),
      StringOffset ad_rewardOffset = default(StringOffset)) {
    builder.StartObject(6);
    DailyTrack.AddId(builder, id);
    DailyTrack.AddAdReward(builder, ad_rewardOffset);
    DailyTrack.AddDaysSince(builder, days_sinceOffset);
    DailyTrack.AddPosition(builder, positionOffset);
    DailyTrack.AddNext(builder, nextOffset);
    DailyTrack.AddRewards(builder, rewardsOffset);
    return DailyTrack.EndDailyTrack(builder);
  }

  public static void StartDailyTrack(FlatBufferBuilder builder) { builder.StartObject(6); }
  public static void AddId(FlatBufferBuilder builder, ulong id) { builder.AddUlong(0, id, 0); }
  public static void AddRewards(FlatBufferBuilder builder, StringOffset rewardsOffset) { builder.AddOffset(1, rewardsOffset.Value, 0); }
  public static void AddNext(FlatBufferBuilder builder, VectorOffset nextOffset) { builder.AddOffset(2, nextOffset.Value, 0); }
  public static VectorOffset CreateNextVector(FlatBufferBuilder builder, long[] data) { builder.StartVector(8, data.Length, 8); for (int i = data.Length - 1; i >= 0; i--) builder.AddLong(data[i]); return builder.EndVector(); }
  public static void StartNextVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 8); }
  public static void AddPosition(FlatBufferBuilder builder, Offset<Daldatec.Int> positionOffset) { builder.AddOffset(3, positionOffset.Value, 0); }
  public static void AddDaysSince(FlatBufferBuilder builder, Offset<Daldatec.Int> daysSinceOffset) { builder.AddOffset(4, daysSinceOffset.Value, 0); }
  public static void AddAdReward(FlatBufferBuilder builder, StringOffset adRewardOffset) { builder.AddOffset(5, adRewardOffset.Value, 0); }
  public static Offset<DailyTrack> EndDailyTrack(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<DailyTrack>(o);
  }
};

public struct DailyTracks : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static DailyTracks GetRootAsDailyTracks(ByteBuffer _bb) { return GetRootAsDailyTracks(_bb, new DailyTracks()); }
  public static DailyTracks GetRootAsDailyTracks(ByteBuffer _bb, DailyTracks obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public DailyTracks __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public DailyTrack? Records(int j) { int o = __p.__offset(4); return o != 0 ? (DailyTrack?)(new DailyTrack()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<DailyTracks> CreateDailyTracks(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    DailyTracks.AddRecords(builder, recordsOffset);
    return DailyTracks.EndDailyTracks(builder);
  }

  public static void StartDailyTracks(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<DailyTrack>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<DailyTracks> EndDailyTracks(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<DailyTracks>(o);
  }
};


}
