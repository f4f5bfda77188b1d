namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct CardDraw : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static CardDraw GetRootAsCardDraw(ByteBuffer _bb) { return GetRootAsCardDraw(_bb, new CardDraw()); }
  public static CardDraw GetRootAsCardDraw(ByteBuffer _bb, CardDraw obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public CardDraw __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string Gadget { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string Kind { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public string FriendlyId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  public int CardsNew { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int CardsTotal { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool Complete { get { int o = __p.__offset(14); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public int ConvertedCredits { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }

  public static Offset<CardDraw> CreateCardDraw(FlatBufferBuilder builder,
      StringOffset gadgetOffset = default(StringOffset),
      StringOffset kindOffset = default(StringOffset),
      StringOffset friendly_idOffset = default(StringOffset),
      int cards_new = 0,
      int cards_total = 0,
      bool complete = false,
      int converted_credits = 0) {
    builder.StartObject(7);
    CardDraw.AddConvertedCredits(builder, converted_credits);
    CardDraw.AddCardsTotal(builder, cards_total);
    CardDraw.AddCardsNew(builder, cards_new);
    CardDraw.AddFriendlyId(builder, friendly_idOffset);
    CardDraw.AddKind(builder, kindOffset);
    CardDraw.AddGadget(builder, gadgetOffset);
    CardDraw.AddComplete(builder, complete);
    return CardDraw.EndCardDraw(builder);
  }

  public static void StartCardDraw(FlatBufferBuilder builder) { builder.StartObject(7); }
  public static void AddGadget(FlatBufferBuilder builder, StringOffset gadgetOffset) { builder.AddOffset(0, gadgetOffset.Value, 0); }
  public static void AddKind(FlatBufferBuilder builder, StringOffset kindOffset) { builder.AddOffset(1, kindOffset.Value, 0); }
  public static void AddFriendlyId(FlatBufferBuilder builder, StringOffset friendlyIdOffset) { builder.AddOffset(2, friendlyIdOffset.Value, 0); }
  public static void AddCardsNew(FlatBufferBuilder builder, int cardsNew) { builder.AddInt(3, cardsNew, 0); }
  public static void AddCardsTotal(FlatBufferBuilder builder, int cardsTotal) { builder.AddInt(4, cardsTotal, 0); }
  public static void AddComplete(FlatBufferBuilder builder, bool complete) { builder.AddBool(5, complete, false); }
  public static void AddConvertedCredits(FlatBufferBuilder builder, int convertedCredits) { builder.AddInt(6, convertedCredits, 0); }
  public static Offset<CardDraw> EndCardDraw(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<CardDraw>(o);
  }
};


}
