/*
 * Identifies a weapon by family, tier and index stored in overlapping bytes, so one int, data,
 * covers all three for conversion and ordering. Implicit conversions build it from a family, an
 * int, a GadgetItemData or a GadgetRecord, and turn it back into a family. Comparisons against a
 * family look at the family alone, while comparisons against gadget data check all three parts.
 */
using System;
using System.Runtime.InteropServices;

[Serializable]
[StructLayout(LayoutKind.Explicit, Pack = 1)]
public struct WeaponId : IComparable<WeaponId>
{
    public const WeaponFamily defaultWeaponFamily = WeaponFamily.potatoGun;
    public const byte defaultTier = 1;
    public const byte defaultIndex = 2;
    public const byte bazookaIndex = 4;
    /// <summary>
    /// These literals must stay in step with the default constants above.
    /// </summary>
    public static WeaponId Default = new WeaponId
    {
        id = WeaponFamily.potatoGun,
        tier = 1,
        index = 2
    };
    
    public static WeaponId bazooka = new WeaponId
    {
        id = WeaponFamily.bazooka,
        tier = 1,
        index = 4
    };
    
    // Named weapons, compared by family: the poison turret's spores, the exploding top's blast and the
    // rocket launcher are the bazooka's and poison turret's families; napalm is the fire gun.
    public const WeaponFamily SpawnerPoison = WeaponFamily.poisonTurret, poisonGun = WeaponFamily.poisonTurret;
    /// <summary>
    /// Both names are the bazooka family, so comparing against either matches any bazooka-family
    /// id.
    /// </summary>
    public const WeaponFamily ExplodingTop = WeaponFamily.bazooka, rocketLauncher = WeaponFamily.bazooka;
    public const WeaponFamily napalmzooka = WeaponFamily.fireGun, boomerang = WeaponFamily.boomerang;

    public static WeaponId melee = new WeaponId
    {
        id = WeaponFamily.melee,
        tier = 0,
        index = 0
    };
    
    /// <summary>
    /// Spans the first four bytes, overlapping id, tier at offset 1 and index at offset 2, so
    /// writing it sets all of them.
    /// </summary>
    [NonSerialized, FieldOffset(0)]
    public int data;

    [NonSerialized, FieldOffset(0)]
    public byte idAsByte;

    [FieldOffset(0)]
    public WeaponFamily id;

    [FieldOffset(1)]
    public byte tier;

    [FieldOffset(2)]
    public byte index;

    public WeaponId(WeaponFamily _id, byte _tier, byte _index)
    {
        // data is cleared first so every overlapped byte starts at zero. The later assignments
        // then set the real parts, whereas reversing the order would wipe them.
        data = 0;
        idAsByte = 0;
        id = _id;
        tier = _tier;
        index = _index;
    }

    public static bool operator ==(WeaponId a, WeaponFamily b) => a.id == b;
    public static bool operator !=(WeaponId a, WeaponFamily b) => a.id != b;

    public static bool operator ==(WeaponFamily a, WeaponId b) => a == b.id;
    public static bool operator !=(WeaponFamily a, WeaponId b) => a != b.id;

    /// <summary>
    /// Tier and index stay zero from the struct's default, so potatoGun converts to 0:0 rather than
    /// Default's 1:2.
    /// </summary>
    public static implicit operator WeaponId(WeaponFamily _id) => new WeaponId { id = _id };
    public static implicit operator WeaponId(int _data) => new WeaponId { data = _data };
    public static implicit operator WeaponFamily(WeaponId _data) => _data.id;

    public static implicit operator WeaponId(GadgetItemData r) => new WeaponId
    {
        id = r.WeaponFamilyId,
        tier = (byte) r.Tier,
        index = (byte) r.IndexInTier
    };
    
    public static implicit operator WeaponId(GadgetRecord r) => r.GadgetItemData;

    /// <summary>
    /// Tier and IndexInTier are cut to a byte before comparing, matching how the conversion above
    /// stores them.
    /// </summary>
    public static bool operator ==(WeaponId a, GadgetItemData r) => a.id == r.WeaponFamilyId && a.tier == (byte) r.Tier &&
                                                                    a.index == (byte) r.IndexInTier;

    public static bool operator !=(WeaponId a, GadgetItemData r) => a.id != r.WeaponFamilyId || a.tier != (byte) r.Tier ||
                                                                    a.index != (byte) r.IndexInTier;

    public static bool operator ==(WeaponId a, GadgetRecord r) => a == r.GadgetItemData;
    public static bool operator !=(WeaponId a, GadgetRecord r) => a != r.GadgetItemData;

    public bool isGattlingGun => id == WeaponFamily.gatlingGun;

    /// <summary>
    /// Default prints as "1:2 potatoGun".
    /// </summary>
    public override string ToString() => $"{tier}:{index} {id}";

    public int CompareTo(WeaponId b)
    {
        // Orders by the whole overlapped int, so all the stored bytes count at once rather than
        // comparing the family first.
        if (data > b.data) return 1;
        if (data < b.data) return -1;
        return 0;
    }
}
