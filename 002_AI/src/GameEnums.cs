/// <summary>Holder of game-wide enums for `using static GameEnums;` (the enums themselves live in their own files).</summary>
public static class GameEnums
{
}
