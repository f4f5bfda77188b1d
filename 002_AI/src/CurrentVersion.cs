/// <summary>The build's version strings: version for the servers and bundles, midVersion (major.minor) for Photon.</summary>
public static class CurrentVersion
{
    public const string version = "3.14.2";
    public static string midVersion => version.Substring(0, version.LastIndexOf('.'));
}
