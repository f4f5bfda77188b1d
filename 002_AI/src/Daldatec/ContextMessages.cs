/*
 * Defines small FlatBuffers tables: messages, pings, player metrics, logins and ads, leaderboard
 * records and rewards, achievement completions and a level number. Every table follows one
 * pattern. GetRootAs reads the root offset at the buffer's position, and properties look up their
 * vtable slot, falling back to 0 or null. Create builds a whole table by calling Start, the Add
 * methods and End in one go. Strings, vectors and nested tables must be created before the Start
 * of the table that holds them, because the builder cannot nest an open object.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct Message : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Message GetRootAsMessage(ByteBuffer _bb) { return GetRootAsMessage(_bb, new Message()); }
  /// <summary>
  /// The 4 bytes at the buffer's current position hold the table's offset relative to that
  /// position, and the sum is the table start. Because obj is a struct passed by value, only the
  /// returned copy is positioned.
  /// </summary>
  public static Message GetRootAsMessage(ByteBuffer _bb, Message obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Message __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Slot 0 holds a 4-byte unsigned value; it reads 0 when absent.
  /// </summary>
  public uint Ugid { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Slot 1 holds an offset to the string, which __string follows; it reads null when absent.
  /// </summary>
  public string Text { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

  /// <summary>
  /// textOffset must already come from the builder, for example via CreateString, before this call
  /// starts the table.
  /// </summary>
  public static Offset<Message> CreateMessage(FlatBufferBuilder builder,
      uint ugid = 0,
      StringOffset textOffset = default(StringOffset)) {
    builder.StartObject(2);
    // The offset is added before the uint; both are 4 bytes, so this order only affects layout,
    // not which slot each lands in.
    Message.AddText(builder, textOffset);
    Message.AddUgid(builder, ugid);
    return Message.EndMessage(builder);
  }

  public static void StartMessage(FlatBufferBuilder builder) { builder.StartObject(2); }
  /// <summary>
  /// A ugid of 0 equals the default and is left out of the buffer.
  /// </summary>
  public static void AddUgid(FlatBufferBuilder builder, uint ugid) { builder.AddUint(0, ugid, 0); }
  public static void AddText(FlatBufferBuilder builder, StringOffset textOffset) { builder.AddOffset(1, textOffset.Value, 0); }
  public static Offset<Message> EndMessage(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Message>(o);
  }
};

/// <summary>
/// A single-field table: an Id of 0 produces an empty table that still reads back as Id 0.
/// </summary>
public struct Ping : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Ping GetRootAsPing(ByteBuffer _bb) { return GetRootAsPing(_bb, new Ping()); }
  public static Ping GetRootAsPing(ByteBuffer _bb, Ping obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Ping __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }

  public static Offset<Ping> CreatePing(FlatBufferBuilder builder,
      uint id = 0) {
    builder.StartObject(1);
    Ping.AddId(builder, id);
    return Ping.EndPing(builder);
  }

  public static void StartPing(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, uint id) { builder.AddUint(0, id, 0); }
  public static Offset<Ping> EndPing(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Ping>(o);
  }
};

/// <summary>
/// Four slots: ugid, metric and count as 4-byte numbers, and a vector of strings in slot 3.
/// </summary>
public struct PlayerMetric : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerMetric GetRootAsPlayerMetric(ByteBuffer _bb) { return GetRootAsPlayerMetric(_bb, new PlayerMetric()); }
  public static PlayerMetric GetRootAsPlayerMetric(ByteBuffer _bb, PlayerMetric obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerMetric __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint Ugid { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Metric and Count are signed 4-byte ints in slots 1 and 2, both 0 when absent.
  /// </summary>
  public int Metric { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Count { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  /// <summary>
  /// Each vector entry is a 4-byte offset to a string, so entry j sits j × 4 bytes past the vector
  /// start. j must be below DataLength, which reads 0 when the vector is absent.
  /// </summary>
  public string Data(int j) { int o = __p.__offset(10); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int DataLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<PlayerMetric> CreatePlayerMetric(FlatBufferBuilder builder,
      uint ugid = 0,
      int metric = 0,
      int count = 0,
      VectorOffset dataOffset = default(VectorOffset)) {
    // Fields are added as data, count, metric, ugid; all four are 4 bytes wide, and the reader
    // finds each by its slot index 3, 2, 1 or 0 whatever the order.
    builder.StartObject(4);
    PlayerMetric.AddData(builder, dataOffset);
    PlayerMetric.AddCount(builder, count);
    PlayerMetric.AddMetric(builder, metric);
    PlayerMetric.AddUgid(builder, ugid);
    return PlayerMetric.EndPlayerMetric(builder);
  }

  public static void StartPlayerMetric(FlatBufferBuilder builder) { builder.StartObject(4); }
  public static void AddUgid(FlatBufferBuilder builder, uint ugid) { builder.AddUint(0, ugid, 0); }
  public static void AddMetric(FlatBufferBuilder builder, int metric) { builder.AddInt(1, metric, 0); }
  public static void AddCount(FlatBufferBuilder builder, int count) { builder.AddInt(2, count, 0); }
  public static void AddData(FlatBufferBuilder builder, VectorOffset dataOffset) { builder.AddOffset(3, dataOffset.Value, 0); }
  /// <summary>
  /// Offsets are added from last to first because the builder fills the buffer backwards, so the
  /// strings read back in the array's order.
  /// </summary>
  public static VectorOffset CreateDataVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// For building the vector by hand: add numElems string offsets in reverse, then call EndVector
  /// and pass its result to AddData.
  /// </summary>
  public static void StartDataVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<PlayerMetric> EndPlayerMetric(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayerMetric>(o);
  }
};

/// <summary>
/// Six slots: outpost, metric, timestamp and data as strings, ugid as an 8-byte unsigned number,
/// and value as a float.
/// </summary>
public struct LeaderboardRecord : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static LeaderboardRecord GetRootAsLeaderboardRecord(ByteBuffer _bb) { return GetRootAsLeaderboardRecord(_bb, new LeaderboardRecord()); }
  public static LeaderboardRecord GetRootAsLeaderboardRecord(ByteBuffer _bb, LeaderboardRecord obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public LeaderboardRecord __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Outpost { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string Metric { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// Unlike the Ugid fields of the other tables here, this one is 8 bytes (ulong) and sits in slot
  /// 2.
  /// </summary>
  public ulong Ugid { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  /// <summary>
  /// A stored 0 and an absent field read the same.
  /// </summary>
  public float Value { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0; } }
  public string Timestamp { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string Data { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }

  public static Offset<LeaderboardRecord> CreateLeaderboardRecord(FlatBufferBuilder builder,
      StringOffset outpostOffset = default(StringOffset),
      StringOffset metricOffset = default(StringOffset),
      ulong ugid = 0,
      float value = 0.0f,
      StringOffset timestampOffset = default(StringOffset),
      StringOffset dataOffset = default(StringOffset)) {
    builder.StartObject(6);
    // The 8-byte ugid is added first and the 4-byte offsets and float after it, which means less
    // padding; slots still come from the index arguments.
    LeaderboardRecord.AddUgid(builder, ugid);
    LeaderboardRecord.AddData(builder, dataOffset);
    LeaderboardRecord.AddTimestamp(builder, timestampOffset);
    LeaderboardRecord.AddValue(builder, value);
    LeaderboardRecord.AddMetric(builder, metricOffset);
    LeaderboardRecord.AddOutpost(builder, outpostOffset);
    return LeaderboardRecord.EndLeaderboardRecord(builder);
  }

  public static void StartLeaderboardRecord(FlatBufferBuilder builder) { builder.StartObject(6); }
  /// <summary>
  /// AddOffset with default 0 leaves a zero offset out, so a default StringOffset passed to
  /// CreateLeaderboardRecord makes that string absent and read as null.
  /// </summary>
  public static void AddOutpost(FlatBufferBuilder builder, StringOffset outpostOffset) { builder.AddOffset(0, outpostOffset.Value, 0); }
  public static void AddMetric(FlatBufferBuilder builder, StringOffset metricOffset) { builder.AddOffset(1, metricOffset.Value, 0); }
  public static void AddUgid(FlatBufferBuilder builder, ulong ugid) { builder.AddUlong(2, ugid, 0); }
  public static void AddValue(FlatBufferBuilder builder, float value) { builder.AddFloat(3, value, 0); }
  public static void AddTimestamp(FlatBufferBuilder builder, StringOffset timestampOffset) { builder.AddOffset(4, timestampOffset.Value, 0); }
  public static void AddData(FlatBufferBuilder builder, StringOffset dataOffset) { builder.AddOffset(5, dataOffset.Value, 0); }
  public static Offset<LeaderboardRecord> EndLeaderboardRecord(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<LeaderboardRecord>(o);
  }
};

public struct PlayerLogin : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerLogin GetRootAsPlayerLogin(ByteBuffer _bb) { return GetRootAsPlayerLogin(_bb, new PlayerLogin()); }
  public static PlayerLogin GetRootAsPlayerLogin(ByteBuffer _bb, PlayerLogin obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerLogin __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// 0 is both the default and the result for a missing field, so a login with ugid 0 cannot be
  /// told apart from an empty table.
  /// </summary>
  public uint Ugid { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }

  public static Offset<PlayerLogin> CreatePlayerLogin(FlatBufferBuilder builder,
      uint ugid = 0) {
    builder.StartObject(1);
    PlayerLogin.AddUgid(builder, ugid);
    return PlayerLogin.EndPlayerLogin(builder);
  }

  public static void StartPlayerLogin(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddUgid(FlatBufferBuilder builder, uint ugid) { builder.AddUint(0, ugid, 0); }
  public static Offset<PlayerLogin> EndPlayerLogin(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayerLogin>(o);
  }
};

public struct PlayerAd : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static PlayerAd GetRootAsPlayerAd(ByteBuffer _bb) { return GetRootAsPlayerAd(_bb, new PlayerAd()); }
  public static PlayerAd GetRootAsPlayerAd(ByteBuffer _bb, PlayerAd obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public PlayerAd __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint Ugid { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Stored as a 4-byte int and cast to PlayerAdKind; the cast keeps any number, including ones
  /// with no named member.
  /// </summary>
  public PlayerAdKind Kind { get { int o = __p.__offset(6); return o != 0 ? (PlayerAdKind)__p.bb.GetInt(o + __p.bb_pos) : (PlayerAdKind)0; } }

  public static Offset<PlayerAd> CreatePlayerAd(FlatBufferBuilder builder,
      uint ugid = 0,
      PlayerAdKind kind = (PlayerAdKind)0) {
    builder.StartObject(2);
    // Kind then ugid; both are 4 bytes and land in slots 1 and 0.
    PlayerAd.AddKind(builder, kind);
    PlayerAd.AddUgid(builder, ugid);
    return PlayerAd.EndPlayerAd(builder);
  }

  public static void StartPlayerAd(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddUgid(FlatBufferBuilder builder, uint ugid) { builder.AddUint(0, ugid, 0); }
  /// <summary>
  /// Kind 0 equals the default and is left out, so it reads back as 0 from the absent field.
  /// </summary>
  public static void AddKind(FlatBufferBuilder builder, PlayerAdKind kind) { builder.AddInt(1, (int)kind, 0); }
  public static Offset<PlayerAd> EndPlayerAd(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<PlayerAd>(o);
  }
};

public struct LeaderboardReward : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static LeaderboardReward GetRootAsLeaderboardReward(ByteBuffer _bb) { return GetRootAsLeaderboardReward(_bb, new LeaderboardReward()); }
  public static LeaderboardReward GetRootAsLeaderboardReward(ByteBuffer _bb, LeaderboardReward obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public LeaderboardReward __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Position is an int in slot 0; a missing field reads 0, the same as an explicit 0.
  /// </summary>
  public int Position { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  /// <summary>
  /// Rewards is a nested table reached through __indirect; it is null when not written.
  /// </summary>
  public PackageYields? Rewards { get { int o = __p.__offset(6); return o != 0 ? (PackageYields?)(new PackageYields()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  /// <summary>
  /// rewardsOffset must point to a PackageYields table finished before this call, because
  /// StartObject cannot run while another object is open.
  /// </summary>
  public static Offset<LeaderboardReward> CreateLeaderboardReward(FlatBufferBuilder builder,
      int position = 0,
      Offset<PackageYields> rewardsOffset = default(Offset<PackageYields>)) {
    builder.StartObject(2);
    LeaderboardReward.AddRewards(builder, rewardsOffset);
    LeaderboardReward.AddPosition(builder, position);
    return LeaderboardReward.EndLeaderboardReward(builder);
  }

  public static void StartLeaderboardReward(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddPosition(FlatBufferBuilder builder, int position) { builder.AddInt(0, position, 0); }
  public static void AddRewards(FlatBufferBuilder builder, Offset<PackageYields> rewardsOffset) { builder.AddOffset(1, rewardsOffset.Value, 0); }
  public static Offset<LeaderboardReward> EndLeaderboardReward(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<LeaderboardReward>(o);
  }
};

public struct AchievementComplete : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static AchievementComplete GetRootAsAchievementComplete(ByteBuffer _bb) { return GetRootAsAchievementComplete(_bb, new AchievementComplete()); }
  public static AchievementComplete GetRootAsAchievementComplete(ByteBuffer _bb, AchievementComplete obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public AchievementComplete __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public int Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  public static Offset<AchievementComplete> CreateAchievementComplete(FlatBufferBuilder builder,
      int id = 0) {
    // The 1 passed to StartObject is the slot count, matching the single Add call for slot 0.
    builder.StartObject(1);
    AchievementComplete.AddId(builder, id);
    return AchievementComplete.EndAchievementComplete(builder);
  }

  public static void StartAchievementComplete(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  public static Offset<AchievementComplete> EndAchievementComplete(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<AchievementComplete>(o);
  }
};

public struct ForceFactorLevel : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ForceFactorLevel GetRootAsForceFactorLevel(ByteBuffer _bb) { return GetRootAsForceFactorLevel(_bb, new ForceFactorLevel()); }
  public static ForceFactorLevel GetRootAsForceFactorLevel(ByteBuffer _bb, ForceFactorLevel obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public ForceFactorLevel __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Level 0 and a missing field both read as 0.
  /// </summary>
  public int Level { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  public static Offset<ForceFactorLevel> CreateForceFactorLevel(FlatBufferBuilder builder,
      int level = 0) {
    builder.StartObject(1);
    ForceFactorLevel.AddLevel(builder, level);
    return ForceFactorLevel.EndForceFactorLevel(builder);
  }

  public static void StartForceFactorLevel(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddLevel(FlatBufferBuilder builder, int level) { builder.AddInt(0, level, 0); }
  /// <summary>
  /// EndObject writes the vtable and returns where the table starts, wrapped as a typed offset for
  /// a parent table or for builder.Finish.
  /// </summary>
  public static Offset<ForceFactorLevel> EndForceFactorLevel(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<ForceFactorLevel>(o);
  }
};


}
