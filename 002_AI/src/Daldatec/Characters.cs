/*
 * Reads and writes a list of character records in FlatBuffers form. To build one, create the
 * appearance string and avatar table first, wrap them with CreateCharacter, and gather the offsets
 * with CreateCharsVector. Then finish with CreateCharacters. Reading starts at GetRootAsCharacters
 * and walks Chars(j) up to CharsLength.
 */
namespace Daldatec
{

using global::System;
using global::FlatBuffers;

public struct Character : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Character GetRootAsCharacter(ByteBuffer _bb) { return GetRootAsCharacter(_bb, new Character()); }
  public static Character GetRootAsCharacter(ByteBuffer _bb, Character obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Character __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ulong Id { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public string Appearance { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
  /// <summary>
  /// The avatar is a nested table: __indirect follows the stored offset to it, and null means the
  /// field is absent.
  /// </summary>
  public Daldatec.String? AvatarUrl { get { int o = __p.__offset(8); return o != 0 ? (Daldatec.String?)(new Daldatec.String()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  public static Offset<Character> CreateCharacter(FlatBufferBuilder builder,
      ulong id = 0,
      StringOffset appearanceOffset = default(StringOffset),
      Offset<Daldatec.String> avatar_urlOffset = default(Offset<Daldatec.String>)) {
    // The count of 3 must cover the highest slot index used, which is 2.
    builder.StartObject(3);
    Character.AddId(builder, id);
    // The add order only decides where bytes land; each field's slot is fixed by the index
    // argument of its Add call.
    Character.AddAvatarUrl(builder, avatar_urlOffset);
    Character.AddAppearance(builder, appearanceOffset);
    return Character.EndCharacter(builder);
  }

  public static void StartCharacter(FlatBufferBuilder builder) { builder.StartObject(3); }
  /// <summary>
  /// The builder leaves out a value equal to the default unless forced, so id 0 is not written and
  /// reads back as 0 anyway.
  /// </summary>
  public static void AddId(FlatBufferBuilder builder, ulong id) { builder.AddUlong(0, id, 0); }
  public static void AddAppearance(FlatBufferBuilder builder, StringOffset appearanceOffset) { builder.AddOffset(1, appearanceOffset.Value, 0); }
  public static void AddAvatarUrl(FlatBufferBuilder builder, Offset<Daldatec.String> avatarUrlOffset) { builder.AddOffset(2, avatarUrlOffset.Value, 0); }
  public static Offset<Character> EndCharacter(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Character>(o);
  }
};

public struct Characters : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static Characters GetRootAsCharacters(ByteBuffer _bb) { return GetRootAsCharacters(_bb, new Characters()); }
  public static Characters GetRootAsCharacters(ByteBuffer _bb, Characters obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public Characters __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Each vector element is a 4-byte offset, so element j starts j × 4 bytes in; j must lie below
  /// CharsLength.
  /// </summary>
  public Character? Chars(int j) { int o = __p.__offset(4); return o != 0 ? (Character?)(new Character()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int CharsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<Characters> CreateCharacters(FlatBufferBuilder builder,
      VectorOffset charsOffset = default(VectorOffset)) {
    builder.StartObject(1);
    Characters.AddChars(builder, charsOffset);
    return Characters.EndCharacters(builder);
  }

  public static void StartCharacters(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddChars(FlatBufferBuilder builder, VectorOffset charsOffset) { builder.AddOffset(0, charsOffset.Value, 0); }
  /// <summary>
  /// The builder writes back to front, so adding from the last element keeps data[0] first when the
  /// vector is read.
  /// </summary>
  public static VectorOffset CreateCharsVector(FlatBufferBuilder builder, Offset<Character>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  /// <summary>
  /// After this call, the caller adds numElems offsets in reverse and closes with EndVector.
  /// </summary>
  public static void StartCharsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<Characters> EndCharacters(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<Characters>(o);
  }
};


}
