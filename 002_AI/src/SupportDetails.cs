/// <summary>
/// Plain struct of strings for device model, OS, app version and account identifiers.
/// </summary>
public struct SupportDetails
{
    public string deviceModel;
    public string deviceOS;
    public string appVersion;
    public string uGenID;
    public string steamID;
}
