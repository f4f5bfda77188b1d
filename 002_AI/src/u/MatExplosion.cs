/*
 * Plays pooled particle explosions. Add takes an idle instance from the prefab's stack or
 * instantiates one, places and scales it, plays it and schedules Stop after lifeTime; Stop clears
 * it and pushes it back. A static active list caps how many play at once, evicting the oldest
 * first. Create and CreateGizmoExplosion pick a weapon-specific or random prefab and pass it to
 * Add with a rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace u {
[RequireComponent(typeof(ParticleSystem))]
[DisallowMultipleComponent]
public class MatExplosion : MonoBehaviour {
    /// <summary>
    /// Cap on explosions playing together; with eight playing, the next Add cancels the oldest
    /// first.
    /// </summary>
    public static int maxActiveExplosions = 8;
    public float lifeTime = 2f;

    /// <summary>
    /// One stack of idle instances per source prefab; a prefab gets a stack the first time Add sees
    /// it with a MatExplosion component.
    /// </summary>
    private static Dictionary<GameObject, Stack<MatExplosion>> _prefabPoolMap =
        new Dictionary<GameObject, Stack<MatExplosion>>();

    private static List<MatExplosion> _activeExplosions = new List<MatExplosion>();
    private ParticleSystem _particleSystem;
    private GameObject _prefab;
    
    /// <summary>
    /// _prefab is set only by Populate, so only instances spawned through Add go back to the pool
    /// when disabled, for example when a parent is deactivated.
    /// </summary>
    private void OnDisable() {
        if (_prefab != null)
            Cancel();
    }
    
    public static void Add(GameObject prefab, Vector3 position, Unity.Mathematics.quaternion q, Transform parent = null, float scaleFactor = 1f) {
        if (!CameraManager.IsInView(position))
            return;
        if (prefab == null)
            return;
        // Cancel removes the first entry through Stop, so each pass shrinks the list and the loop
        // ends.
        while (_activeExplosions.Count >= MatExplosion.maxActiveExplosions)
            _activeExplosions[0].Cancel();
        if (!_prefabPoolMap.ContainsKey(prefab)) {
            if (!(bool) prefab.GetComponent<MatExplosion>())
                return;
            _prefabPoolMap.Add(prefab, new Stack<MatExplosion>());
        }
        MatExplosion matExplosion = null;
        // Entries destroyed while pooled compare equal to null in Unity and are skipped.
        while (_prefabPoolMap[prefab].Count > 0) {
            matExplosion = _prefabPoolMap[prefab].Pop();
            if (matExplosion != null)
                break;
        }
        if (matExplosion == null) {
            matExplosion = Instantiate(prefab, position, q).GetComponent<MatExplosion>();
            matExplosion.Populate(prefab);
        } else
            matExplosion.transform.SetPositionAndRotation(position, q);
        // Sets the scale from the prefab's scale, so a reused instance does not carry over the
        // scale of its previous play. It is set before parenting, so a scaled parent does not change
        // the world scale.
        matExplosion.transform.localScale = prefab.transform.localScale * scaleFactor;
        if ((bool) parent)
            matExplosion.transform.SetParent(parent);
        matExplosion.Play();
    }

    private void Cancel() {
        // Drops the pending timed Stop, so a reused instance is not stopped early by a call
        // scheduled for its previous play.
        CancelInvoke("Stop");
        Stop();
    }
    
    private void Stop() {
        _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Unparents so a pooled instance is not moved or destroyed along with its last parent.
        if(transform.parent != null)
            transform.SetParent(null);
        // Pushes only on a successful Remove, so a second Stop on the same instance does not put
        // it on the stack twice.
        if (_activeExplosions.Remove(this))
            _prefabPoolMap[_prefab].Push(this);
    }

    private void Play() {
        _particleSystem.Play(true);
        _activeExplosions.Add(this);
        Invoke("Stop", lifeTime);
    }

    private bool Populate(GameObject prefab) {
        _prefab = prefab;
        _particleSystem = gameObject.GetComponent<ParticleSystem>();
        return _particleSystem != null;
    }
    
    public static void Create(WeaponId weaponId, Vector3 position, Vector3 n, bool airborne) {
        if (!CameraManager.IsInView(position) || weaponId.id == WeaponFamily.none)
            return;
        if (weaponId.tier > 0) {
            var _prefabs = InventoryManager.GetGadgetRecord(weaponId).Prefabs;
            // Airborne hits use the airborne detonation prefab when one is set; otherwise the
            // collision effect is used.
            var effectPrefab = (airborne && _prefabs.ProjectileAirborneDetionationPrefab != null) ? _prefabs.ProjectileAirborneDetionationPrefab : _prefabs.ProjectileCollisionEffectPrefab;
            Add(effectPrefab, position, Quat.LookRotationWithRandomRoll(n));
            return;
        }
        var instance = GameStateManager.instance;
        // For tier 0, ray weapons use the zap effects, RubberSquirrel the potato set, and every
        // other weapon the block explosions.
        var sourcePrefabs = WeaponFamilyHelpers.IsRayWeapon(weaponId.id) ? instance.hitEffectZap : weaponId == WeaponFamily.RubberSquirrel ? instance.blockExplosionPotatoPrefabs : instance.blockExplosionPrefabs;
        if (sourcePrefabs == null) {
            Debug.LogError("Explosion pool not initialized");
        } else {
            MatExplosion.Add(sourcePrefabs.SelectRandom(), position, Quat.RandomZRotation());
        }
    }
    
    public static void CreateGizmoExplosion(Vector3 pos) {
        MatExplosion.Add(GameStateManager.instance.gizmoExplosionPrefabs.SelectRandom(), pos, Quat.RandomZRotation());
    }
}

}
