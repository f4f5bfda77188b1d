/*
 * Read-only views over a FlatBuffers buffer. DailyTracks is a root table holding a vector of
 * DailyTrack tables. Each DailyTrack exposes an id, two strings, a vector of longs and two nested
 * Int tables. Each struct keeps only a buffer and a table position in __p. Every property
 * therefore re-reads the bytes on each call and returns the type's default, or null, when its
 * field is absent.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct DailyTrack : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static DailyTrack GetRootAsDailyTrack(ByteBuffer _bb) { return GetRootAsDailyTrack(_bb, new DailyTrack()); }
  /// <summary>
  /// The root is found by reading the 32-bit offset stored at the buffer's current Position and
  /// adding it to that Position; e.g. Position 0 holding the value 12 puts the table at byte 12.
  /// </summary>
  public static DailyTrack GetRootAsDailyTrack(ByteBuffer _bb, DailyTrack obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public DailyTrack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// __offset takes the field's vtable slot (4 for the first field, 6 for the second, rising by 2)
  /// and returns 0 when the field was not written, so an absent Id reads as 0.
  /// </summary>
  public ulong Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public string Rewards { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// Elements are 8-byte longs, so item j sits j*8 bytes past the vector start; j is not checked
  /// and must stay below NextLength.
  /// </summary>
  public long Next(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(__p.__vector(o) + j * 8) : (long)0; }
  public int NextLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// Nested tables are reached through __indirect; an absent field gives null rather than an empty
  /// Int.
  /// </summary>
  public Daldatec.Int? Position { get { int o = __p.__offset(10); return o != 0 ? (Daldatec.Int?)(new Daldatec.Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Daldatec.Int? DaysSince { get { int o = __p.__offset(12); return o != 0 ? (Daldatec.Int?)(new Daldatec.Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public string AdReward { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
};

public struct DailyTracks : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static DailyTracks GetRootAsDailyTracks(ByteBuffer _bb) { return GetRootAsDailyTracks(_bb, new DailyTracks()); }
  public static DailyTracks GetRootAsDailyTracks(ByteBuffer _bb, DailyTracks obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public DailyTracks __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each vector slot holds a 4-byte offset to a DailyTrack, which __indirect follows; j must be
  /// below RecordsLength.
  /// </summary>
  public DailyTrack? Records(int j) { int o = __p.__offset(4); return o != 0 ? (DailyTrack?)(new DailyTrack()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
};


}
