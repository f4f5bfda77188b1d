/*
 * Bullet subclass that adds no behaviour of its own.
 */
using UnityEngine;
using u;
using static Unity.Mathematics.math;
using Photon.Pun;

public class BuffGunBullet : Bullet
{
}
