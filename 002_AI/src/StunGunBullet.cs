/*
 * Declares a bullet type with no behaviour beyond Bullet's own.
 */
using Photon.Pun;
using UnityEngine;

public class StunGunBullet : Bullet
{
}
