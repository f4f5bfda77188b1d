using System;
using FlatBuffers;

namespace Daldatec
{

using global::System;
using global::System.Collections.Generic;
using global::FlatBuffers;

public struct Match : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Match GetRootAsMatch(ByteBuffer _bb) { return GetRootAsMatch(_bb, new Match()); }
  public static Match GetRootAsMatch(ByteBuffer _bb, Match obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Match __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Id { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetIdBytes() { return __p.__vector_as_span(4); }
#else
  public ArraySegment<byte>? GetIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public String? StartedAt { get { int o = __p.__offset(6); return o != 0 ? (String?)(new String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public String? EndedAt { get { int o = __p.__offset(8); return o != 0 ? (String?)(new String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public String? Pool { get { int o = __p.__offset(10); return o != 0 ? (String?)(new String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public ulong Host { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public ulong Arena { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public string Kind { get { int o = __p.__offset(16); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetKindBytes() { return __p.__vector_as_span(16); }
#else
  public ArraySegment<byte>? GetKindBytes() { return __p.__vector_as_arraysegment(16); }
#endif
  public bool Ranked { get { int o = __p.__offset(18); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public Teams? Teams { get { int o = __p.__offset(20); return o != 0 ? (Teams?)(new Teams()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Summary? Summary { get { int o = __p.__offset(22); return o != 0 ? (Summary?)(new Summary()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  public static Offset<Match> CreateMatch(FlatBufferBuilder builder,
      StringOffset idOffset = default(StringOffset),
      Offset<String> started_atOffset = default(Offset<String>),
      Offset<String> ended_atOffset = default(Offset<String>),
      Offset<String> poolOffset = default(Offset<String>),
      ulong host = 0,
      ulong arena = 0,
      StringOffset kindOffset = default(StringOffset),
      bool ranked = false,
      Offset<Teams> teamsOffset = default(Offset<Teams>),
      Offset<Summary> summaryOffset = default(Offset<Summary>)) {
    builder.StartObject(10);
    Match.AddArena(builder, arena);
    Match.AddHost(builder, host);
    Match.AddSummary(builder, summaryOffset);
    Match.AddTeams(builder, teamsOffset);
    Match.AddKind(builder, kindOffset);
    Match.AddPool(builder, poolOffset);
    Match.AddEndedAt(builder, ended_atOffset);
    Match.AddStartedAt(builder, started_atOffset);
    Match.AddId(builder, idOffset);
    Match.AddRanked(builder, ranked);
    return Match.EndMatch(builder);
  }

  public static void StartMatch(FlatBufferBuilder builder) { builder.StartObject(10); }
  public static void AddId(FlatBufferBuilder builder, StringOffset idOffset) { builder.AddOffset(0, idOffset.Value, 0); }
  public static void AddStartedAt(FlatBufferBuilder builder, Offset<String> startedAtOffset) { builder.AddOffset(1, startedAtOffset.Value, 0); }
  public static void AddEndedAt(FlatBufferBuilder builder, Offset<String> endedAtOffset) { builder.AddOffset(2, endedAtOffset.Value, 0); }
  public static void AddPool(FlatBufferBuilder builder, Offset<String> poolOffset) { builder.AddOffset(3, poolOffset.Value, 0); }
  public static void AddHost(FlatBufferBuilder builder, ulong host) { builder.AddUlong(4, host, 0); }
  public static void AddArena(FlatBufferBuilder builder, ulong arena) { builder.AddUlong(5, arena, 0); }
  public static void AddKind(FlatBufferBuilder builder, StringOffset kindOffset) { builder.AddOffset(6, kindOffset.Value, 0); }
  public static void AddRanked(FlatBufferBuilder builder, bool ranked) { builder.AddBool(7, ranked, false); }
  public static void AddTeams(FlatBufferBuilder builder, Offset<Teams> teamsOffset) { builder.AddOffset(8, teamsOffset.Value, 0); }
  public static void AddSummary(FlatBufferBuilder builder, Offset<Summary> summaryOffset) { builder.AddOffset(9, summaryOffset.Value, 0); }
  public static Offset<Match> EndMatch(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Match>(o);
  }
};

public struct MatchReward : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static MatchReward GetRootAsMatchReward(ByteBuffer _bb) { return GetRootAsMatchReward(_bb, new MatchReward()); }
  public static MatchReward GetRootAsMatchReward(ByteBuffer _bb, MatchReward obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public MatchReward __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong Player { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public int Credits { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int BonusCredits { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public Int64? Token { get { int o = __p.__offset(10); return o != 0 ? (Int64?)(new Int64()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public bool Full { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public CardDraw? CardDraw { get { int o = __p.__offset(14); return o != 0 ? (CardDraw?)(new CardDraw()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public string AdReward { get { int o = __p.__offset(16); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetAdRewardBytes() { return __p.__vector_as_span(16); }
#else
  public ArraySegment<byte>? GetAdRewardBytes() { return __p.__vector_as_arraysegment(16); }
#endif
  public string AdRewardPreview { get { int o = __p.__offset(18); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetAdRewardPreviewBytes() { return __p.__vector_as_span(18); }
#else
  public ArraySegment<byte>? GetAdRewardPreviewBytes() { return __p.__vector_as_arraysegment(18); }
#endif
  public PackageYields? Rewards { get { int o = __p.__offset(20); return o != 0 ? (PackageYields?)(new PackageYields()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public PackageYields? Bonus { get { int o = __p.__offset(22); return o != 0 ? (PackageYields?)(new PackageYields()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  public static Offset<MatchReward> CreateMatchReward(FlatBufferBuilder builder,
      ulong player = 0,
      int credits = 0,
      int bonus_credits = 0,
      Offset<Int64> tokenOffset = default(Offset<Int64>),
      bool full = false,
      Offset<CardDraw> card_drawOffset = default(Offset<CardDraw>),
      StringOffset ad_rewardOffset = default(StringOffset),
      StringOffset ad_reward_previewOffset = default(StringOffset),
      Offset<PackageYields> rewardsOffset = default(Offset<PackageYields>),
      Offset<PackageYields> bonusOffset = default(Offset<PackageYields>)) {
    builder.StartObject(10);
    MatchReward.AddPlayer(builder, player);
    MatchReward.AddBonus(builder, bonusOffset);
    MatchReward.AddRewards(builder, rewardsOffset);
    MatchReward.AddAdRewardPreview(builder, ad_reward_previewOffset);
    MatchReward.AddAdReward(builder, ad_rewardOffset);
    MatchReward.AddCardDraw(builder, card_drawOffset);
    MatchReward.AddToken(builder, tokenOffset);
    MatchReward.AddBonusCredits(builder, bonus_credits);
    MatchReward.AddCredits(builder, credits);
    MatchReward.AddFull(builder, full);
    return MatchReward.EndMatchReward(builder);
  }

  public static void StartMatchReward(FlatBufferBuilder builder) { builder.StartObject(10); }
  public static void AddPlayer(FlatBufferBuilder builder, ulong player) { builder.AddUlong(0, player, 0); }
  public static void AddCredits(FlatBufferBuilder builder, int credits) { builder.AddInt(1, credits, 0); }
  public static void AddBonusCredits(FlatBufferBuilder builder, int bonusCredits) { builder.AddInt(2, bonusCredits, 0); }
  public static void AddToken(FlatBufferBuilder builder, Offset<Int64> tokenOffset) { builder.AddOffset(3, tokenOffset.Value, 0); }
  public static void AddFull(FlatBufferBuilder builder, bool full) { builder.AddBool(4, full, false); }
  public static void AddCardDraw(FlatBufferBuilder builder, Offset<CardDraw> cardDrawOffset) { builder.AddOffset(5, cardDrawOffset.Value, 0); }
  public static void AddAdReward(FlatBufferBuilder builder, StringOffset adRewardOffset) { builder.AddOffset(6, adRewardOffset.Value, 0); }
  public static void AddAdRewardPreview(FlatBufferBuilder builder, StringOffset adRewardPreviewOffset) { builder.AddOffset(7, adRewardPreviewOffset.Value, 0); }
  public static void AddRewards(FlatBufferBuilder builder, Offset<PackageYields> rewardsOffset) { builder.AddOffset(8, rewardsOffset.Value, 0); }
  public static void AddBonus(FlatBufferBuilder builder, Offset<PackageYields> bonusOffset) { builder.AddOffset(9, bonusOffset.Value, 0); }
  public static Offset<MatchReward> EndMatchReward(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MatchReward>(o);
  }
};

public struct MatchScore : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static MatchScore GetRootAsMatchScore(ByteBuffer _bb) { return GetRootAsMatchScore(_bb, new MatchScore()); }
  public static MatchScore GetRootAsMatchScore(ByteBuffer _bb, MatchScore obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public MatchScore __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong Player { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public int Score { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  public static Offset<MatchScore> CreateMatchScore(FlatBufferBuilder builder,
      ulong player = 0,
      int score = 0) {
    builder.StartObject(2);
    MatchScore.AddPlayer(builder, player);
    MatchScore.AddScore(builder, score);
    return MatchScore.EndMatchScore(builder);
  }

  public static void StartMatchScore(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddPlayer(FlatBufferBuilder builder, ulong player) { builder.AddUlong(0, player, 0); }
  public static void AddScore(FlatBufferBuilder builder, int score) { builder.AddInt(1, score, 0); }
  public static Offset<MatchScore> EndMatchScore(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<MatchScore>(o);
  }
};


}
