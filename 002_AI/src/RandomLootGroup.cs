/// <summary>
/// Internal enum with None at zero and one named loot group.
/// </summary>
internal enum RandomLootGroup
{
    None,
    FindersFalls
}
