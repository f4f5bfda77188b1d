/*
 * Player reply wrapping one inventory loadout record.
 */
using System;

[Serializable]
[ResponsePlayer]
public class LoadoutResponse
{
    public InventoryLoadoutRecord loadout;
}
