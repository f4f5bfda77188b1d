/*
 * Declares a weapon type with no behaviour beyond Weapon's own.
 */
using UnityEngine;

public class GrenadeThrower : Weapon
{
}
