/// <summary>Store listing a build is published under (KochavaManager picks its tracking GUID by it).</summary>
public enum AppStoreRegion { NA, PH }
