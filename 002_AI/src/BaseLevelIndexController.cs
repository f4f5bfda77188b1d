/// <summary>Shared names of the level index windows (imported with using static by AdminIndexController).</summary>
public static class BaseLevelIndexController
{
}
