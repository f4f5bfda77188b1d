/// <summary>
/// A variant's icon asset; has no fields, so it serialises as an empty object (null when absent).
/// </summary>
public struct ImageAssetRecord
{
}
