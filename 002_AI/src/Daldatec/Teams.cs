/*
 * Read-only FlatBuffers accessors for match results. Teams holds a vector of Parties tables, one
 * per team, and Summary holds a vector of MatchScore tables. Both find element j by reading the
 * 4-byte offset at vector start + j*4 and following it to the child table.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

/// <summary>
/// A match's teams, each a list of parties.
/// </summary>
public struct Teams : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Teams GetRootAsTeams(ByteBuffer _bb) { return GetRootAsTeams(_bb, new Teams()); }
  public static Teams GetRootAsTeams(ByteBuffer _bb, Teams obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Teams __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each call wraps a new Parties struct around the same buffer, so it reads the data in place. j
  /// should stay below RecordsLength, and a missing vector returns null.
  /// </summary>
  public Parties? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Parties?)(new Parties()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
};

public struct Summary : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Summary GetRootAsSummary(ByteBuffer _bb) { return GetRootAsSummary(_bb, new Summary()); }
  public static Summary GetRootAsSummary(ByteBuffer _bb, Summary obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Summary __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public MatchScore? Scores(int j) { int o = __p.__offset(4); return o != 0 ? (MatchScore?)(new MatchScore()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
};


}
