/*
 * Serializable record pairing an owner's integer ugid with a name.
 */
using System;

[Serializable]
public class ArenaOwnerRecord {
    public int ugid;

    public string name;
}
