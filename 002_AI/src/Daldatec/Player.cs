/*
 * Reads and writes a player table of twenty fields in a FlatBuffers buffer. The fields are an id,
 * counters stored as longs, a few ints, a string, an int vector, and references to nested String,
 * Int and Boolean tables. Reading goes through GetRootAsPlayer and then the properties, each
 * returning 0 or null when its field was not written. Writing either calls CreatePlayer with every
 * value at once, or calls StartPlayer, any Add methods, then EndPlayer. In both paths the nested
 * tables, the Meta string and the States vector must be built on the same builder before the table
 * is started.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct Player : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Player GetRootAsPlayer(ByteBuffer _bb) { return GetRootAsPlayer(_bb, new Player()); }
  public static Player GetRootAsPlayer(ByteBuffer _bb, Player obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Player __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong Ugid { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  /// <summary>
  /// Name is a nested table reached through __indirect, not an inline string, so a missing name
  /// gives null rather than an empty value.
  /// </summary>
  public Daldatec.String? Name { get { int o = __p.__offset(6); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  /// <summary>
  /// Numeric fields equal to 0 are not stored by the Add methods, so a stored 0 and an absent field
  /// both read as 0.
  /// </summary>
  public long Credits { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Crystals { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Xp { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Delta { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Level { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Matches { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Wins { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Losses { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public long Draws { get { int o = __p.__offset(24); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public string Meta { get { int o = __p.__offset(26); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public Daldatec.Int? Renames { get { int o = __p.__offset(28); return o != 0 ? (Daldatec.Int?)(new Daldatec.Int()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  /// <summary>
  /// States holds 4-byte ints; element j is j*4 bytes past the vector start, and j must be below
  /// StatesLength.
  /// </summary>
  public int States(int j) { int o = __p.__offset(30); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : (int)0; }
  public int StatesLength { get { int o = __p.__offset(30); return o != 0 ? __p.__vector_len(o) : 0; } }
  public Daldatec.String? Region { get { int o = __p.__offset(32); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Daldatec.String? Country { get { int o = __p.__offset(34); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  /// <summary>
  /// Approved is an offset to a nested Boolean table: null when absent, otherwise a view of that
  /// table.
  /// </summary>
  public Daldatec.Boolean? Approved { get { int o = __p.__offset(36); return o != 0 ? (Daldatec.Boolean?)(new Daldatec.Boolean()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public int Invites { get { int o = __p.__offset(38); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int GadgetLoadouts { get { int o = __p.__offset(40); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int GizmoLoadouts { get { int o = __p.__offset(42); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  /// <summary>
  /// Each parameter defaults to the value its Add method treats as absent, so leaving a parameter
  /// out omits that field from the table.
  /// </summary>
  public static Offset<Player> CreatePlayer(FlatBufferBuilder builder,
      ulong ugid = 0,
      Offset<Daldatec.String> nameOffset = default(Offset<Daldatec.String>),
      long credits = 0,
      long crystals = 0,
      long xp = 0,
      long delta = 0,
      long level = 0,
      long matches = 0,
      long wins = 0,
      long losses = 0,
      long draws = 0,
      StringOffset metaOffset = default(StringOffset),
      Offset<Daldatec.Int> renamesOffset = default(Offset<Daldatec.Int>),
      VectorOffset statesOffset = default(VectorOffset),
      Offset<Daldatec.String> regionOffset = default(Offset<Daldatec.String>),
      Offset<Daldatec.String> countryOffset = default(Offset<Daldatec.String>),
      Offset<Daldatec.Boolean> approvedOffset = default(Offset<Daldatec.Boolean>),
      int invites = 0,
      int gadget_loadouts = 0,
      int gizmo_loadouts = 0) {
    // The 8-byte fields are added first, then the 4-byte ints, then the 4-byte offsets, each group
    // from the highest slot down; ordering by size means no padding is needed between fields.
    builder.StartObject(20);
    Player.AddDraws(builder, draws);
    Player.AddLosses(builder, losses);
    Player.AddWins(builder, wins);
    Player.AddMatches(builder, matches);
    Player.AddLevel(builder, level);
    Player.AddDelta(builder, delta);
    Player.AddXp(builder, xp);
    Player.AddCrystals(builder, crystals);
    Player.AddCredits(builder, credits);
    Player.AddUgid(builder, ugid);
    Player.AddGizmoLoadouts(builder, gizmo_loadouts);
    Player.AddGadgetLoadouts(builder, gadget_loadouts);
    Player.AddInvites(builder, invites);
    Player.AddApproved(builder, approvedOffset);
    Player.AddCountry(builder, countryOffset);
    Player.AddRegion(builder, regionOffset);
    Player.AddStates(builder, statesOffset);
    Player.AddRenames(builder, renamesOffset);
    Player.AddMeta(builder, metaOffset);
    Player.AddName(builder, nameOffset);
    return Player.EndPlayer(builder);
  }

  public static void StartPlayer(FlatBufferBuilder builder) { builder.StartObject(20); }
  /// <summary>
  /// Slot n maps to vtable offset 4 + 2n, which is why the Ugid getter looks up 4 and the
  /// GizmoLoadouts getter looks up 42.
  /// </summary>
  public static void AddUgid(FlatBufferBuilder builder, ulong ugid) { builder.AddUlong(0, ugid, 0); }
  public static void AddName(FlatBufferBuilder builder, Offset<Daldatec.String> nameOffset) { builder.AddOffset(1, nameOffset.Value, 0); }
  public static void AddCredits(FlatBufferBuilder builder, long credits) { builder.AddLong(2, credits, 0); }
  public static void AddCrystals(FlatBufferBuilder builder, long crystals) { builder.AddLong(3, crystals, 0); }
  public static void AddXp(FlatBufferBuilder builder, long xp) { builder.AddLong(4, xp, 0); }
  public static void AddDelta(FlatBufferBuilder builder, long delta) { builder.AddLong(5, delta, 0); }
  public static void AddLevel(FlatBufferBuilder builder, long level) { builder.AddLong(6, level, 0); }
  public static void AddMatches(FlatBufferBuilder builder, long matches) { builder.AddLong(7, matches, 0); }
  public static void AddWins(FlatBufferBuilder builder, long wins) { builder.AddLong(8, wins, 0); }
  public static void AddLosses(FlatBufferBuilder builder, long losses) { builder.AddLong(9, losses, 0); }
  public static void AddDraws(FlatBufferBuilder builder, long draws) { builder.AddLong(10, draws, 0); }
  /// <summary>
  /// A default StringOffset or Offset has value 0 and is skipped, which makes the matching getter
  /// return null.
  /// </summary>
  public static void AddMeta(FlatBufferBuilder builder, StringOffset metaOffset) { builder.AddOffset(11, metaOffset.Value, 0); }
  public static void AddRenames(FlatBufferBuilder builder, Offset<Daldatec.Int> renamesOffset) { builder.AddOffset(12, renamesOffset.Value, 0); }
  public static void AddStates(FlatBufferBuilder builder, VectorOffset statesOffset) { builder.AddOffset(13, statesOffset.Value, 0); }
  /// <summary>
  /// Ints are added from the last element to the first because the builder fills the buffer
  /// backwards; e.g. {5, 7} is added as 7 then 5, and States(0) reads back as 5.
  /// </summary>
  public static VectorOffset CreateStatesVector(FlatBufferBuilder builder, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
  /// <summary>
  /// Only reserves the vector; the caller adds numElems ints with builder.AddInt in reverse order
  /// and closes it with builder.EndVector.
  /// </summary>
  public static void StartStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddRegion(FlatBufferBuilder builder, Offset<Daldatec.String> regionOffset) { builder.AddOffset(14, regionOffset.Value, 0); }
  public static void AddCountry(FlatBufferBuilder builder, Offset<Daldatec.String> countryOffset) { builder.AddOffset(15, countryOffset.Value, 0); }
  public static void AddApproved(FlatBufferBuilder builder, Offset<Daldatec.Boolean> approvedOffset) { builder.AddOffset(16, approvedOffset.Value, 0); }
  public static void AddInvites(FlatBufferBuilder builder, int invites) { builder.AddInt(17, invites, 0); }
  public static void AddGadgetLoadouts(FlatBufferBuilder builder, int gadgetLoadouts) { builder.AddInt(18, gadgetLoadouts, 0); }
  public static void AddGizmoLoadouts(FlatBufferBuilder builder, int gizmoLoadouts) { builder.AddInt(19, gizmoLoadouts, 0); }
  /// <summary>
  /// Returns the offset of the finished table, to pass to builder.Finish or to a parent table's Add
  /// method.
  /// </summary>
  public static Offset<Player> EndPlayer(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Player>(o);
  }
};


}
