/// <summary>
/// Empty record type with no fields or members.
/// </summary>
public class MaterialAssetRecord
{
}
