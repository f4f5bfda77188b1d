/// <summary>
/// The stored byte is positional. none is last (18), so new families added before it renumber it.
/// </summary>
public enum WeaponFamily:byte
{
	catapult,
	grenade,
	bazooka,
	jetpack,
	artillery2,
	grapplingHook,
	potatoGun,
    stunGun,
    bubbleGun,
    romanCandle,
    baitGun,
    blockGun,
    buffGun,
    baddieGun,
    melee,
    gatlingGun,
    boomerang,
	poisonTurret,
    none,
    // Named by callers; after none so stored values keep their meaning.
    turret2, RubberSquirrel, burnBullets, fire, fireGun, meleeGun, terminusGun, Fists, gizmo,
    grapplingGun = grapplingHook,
}
