/// <summary>
/// Extension methods that read the per-setting block counts kept by SettingBlock; a setting is set
/// when its count is nonzero.
/// </summary>
public static class SettingBlockStatic
{
    public static int Get(this SettingBlock.Setting setting)
    {
        return SettingBlock.settings[(int)setting];
    }

    public static bool IsNotSet(this SettingBlock.Setting setting)
    {
        return SettingBlock.settings[(int)setting] == 0;
    }

    public static bool IsSet(this SettingBlock.Setting setting)
    {
        return SettingBlock.settings[(int)setting] != 0;
    }
}
