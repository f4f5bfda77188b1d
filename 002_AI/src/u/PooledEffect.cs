/*
 * Pools effect objects per source prefab and hands them out as GameObjects. Get reuses or
 * instantiates an instance, positions it, plays it and adds it to a shared active list capped at
 * maxActiveEffects. The caller ends it with the static Recycle, which stops it, unparents it and
 * pushes it back on its prefab's stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvviNex;

namespace u {
public class PooledEffect : MonoBehaviour {
    public static int maxActiveEffects = 8;
    private static List<PooledEffect> activeEffects = new List<PooledEffect>();
    private static Dictionary<GameObject, Stack<PooledEffect>> prefabPoolMap = new Dictionary<GameObject, Stack<PooledEffect>>();
    private GameObject prefab;
    private ParticleSystem particleSystem;

    public static GameObject Get(GameObject prefab, Vector3 position = default, Transform parent = null) {
        if (prefab == null)
            return null;

        // Cancels the oldest active effects once the active limit is reached.
        while (activeEffects.Count >= maxActiveEffects)
            activeEffects[0].Cancel();

        if (!prefabPoolMap.ContainsKey(prefab)) {
            // A prefab without a PooledEffect component is refused, returning null, and gets no
            // stack.
            if (!(bool) prefab.GetComponent<PooledEffect>())
                return null;
            prefabPoolMap.Add(prefab, new Stack<PooledEffect>());
        }
        PooledEffect pooledEffect = null;
        while (prefabPoolMap[prefab].Count > 0) {
            pooledEffect = prefabPoolMap[prefab].Pop();
            if (pooledEffect != null)
                break;
        }
        if (pooledEffect == null) {
            pooledEffect = Instantiate(prefab).GetComponent<PooledEffect>();
            if (pooledEffect == null)
                return null;
            pooledEffect.Populate(prefab);
        }
        // With a parent, the position is local to that parent. The scale is saved before SetParent
        // and restored after it, so the instance keeps its own local scale. Without a parent, the
        // position is in world space.
        if (parent != null) {
            var transform = pooledEffect.transform;
            var localScale = transform.localScale;
            transform.SetParent(parent);
            transform.SetLocalPosition(position);
            transform.localScale = localScale;
        } else {
            pooledEffect.transform.SetPosition(position);
        }
        pooledEffect.Play();
        activeEffects.Add(pooledEffect);
        return pooledEffect.gameObject;
    }

    public static void Recycle(GameObject go) {
        PooledEffect pooledEffect = go.GetComponent<PooledEffect>();
        if (pooledEffect == null)
            return;
        pooledEffect.Recycle();
    }

    private void Populate(GameObject prefabGO) {
        this.prefab = prefabGO;
        this.particleSystem = gameObject.GetComponent<ParticleSystem>();
    }

    private void Recycle() {
        Stop();
        if(transform.parent!=null)
            transform.SetParent(null);
        // Only an effect still in the active list goes back on the stack, so recycling twice
        // pushes it once.
        if (activeEffects.Remove(this)) {
            prefabPoolMap[this.prefab].Push(this);
        }
    }

    private void Cancel() {
        CancelInvoke("Recycle");
        this.Recycle();
    }

    /// <summary>
    /// An effect destroyed with its parent while in play leaves the active list.
    /// </summary>
    private void OnDestroy() {
        // Any stack entry it leaves is skipped later by Get, because destroyed objects compare
        // equal to null.
        activeEffects.Remove(this);
    }

    private void Play() {
        gameObject.SetActive(true);
        if(particleSystem != null)
            particleSystem.Play(true);
    }
    
    private void Stop() {
        this.SetActive(false);
        if(particleSystem != null)
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}

}
