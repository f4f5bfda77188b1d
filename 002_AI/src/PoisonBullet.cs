/*
 * Declares a bullet type with no behaviour beyond Bullet's own.
 */
using UnityEngine;

public class PoisonBullet : Bullet
{
}
