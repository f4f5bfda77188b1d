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

  public Parties? Records(int j) { int o = __p.__offset(4); return o != 0 ? (Parties?)(new Parties()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int RecordsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Teams> CreateTeams(FlatBufferBuilder builder,
      VectorOffset recordsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Teams.AddRecords(builder, recordsOffset);
    return Teams.EndTeams(builder);
  }

  public static void StartTeams(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddRecords(FlatBufferBuilder builder, VectorOffset recordsOffset) { builder.AddOffset(0, recordsOffset.Value, 0); }
  public static VectorOffset CreateRecordsVector(FlatBufferBuilder builder, Offset<Parties>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartRecordsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Teams> EndTeams(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Teams>(o);
  }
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
  public int ScoresLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Summary> CreateSummary(FlatBufferBuilder builder,
      VectorOffset scoresOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Summary.AddScores(builder, scoresOffset);
    return Summary.EndSummary(builder);
  }

  public static void StartSummary(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddScores(FlatBufferBuilder builder, VectorOffset scoresOffset) { builder.AddOffset(0, scoresOffset.Value, 0); }
  public static VectorOffset CreateScoresVector(FlatBufferBuilder builder, Offset<MatchScore>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartScoresVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Summary> EndSummary(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Summary>(o);
  }
};


}
