/// <summary>
/// Extension tests for whether a weapon family is the stun gun or the gatling gun.
/// </summary>
public static class WeaponFamilyHelpers
{
    public static bool IsRayWeapon(this WeaponFamily a) => a == WeaponFamily.stunGun;
    public static bool IsGattlingGun(this WeaponFamily a) => a == WeaponFamily.gatlingGun;
}
