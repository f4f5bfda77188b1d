/// <summary>Holder for loadout helpers imported with `using static LoadoutManager;` by the HUDs (loadouts themselves live in InventoryManager).</summary>
public static class LoadoutManager
{
}
