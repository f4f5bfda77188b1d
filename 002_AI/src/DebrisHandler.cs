/*
 * Pools short-lived debris objects by prefab. Allocate reuses an inactive instance from that
 * prefab's free list, or instantiates a new one, and tracks it with a removal time ten seconds
 * ahead. A coroutine started in Start checks every two seconds and returns expired entries to the
 * pool. Free(GameObject) returns one object early, and Cleanup, run on disable, returns every
 * tracked entry. The static entry points go through the singleton instance, so it must exist
 * before they are called.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using u;

public class DebrisHandler : SingleMonoBehaviour<DebrisHandler>
{
    const float debrisLifeTime = 10.0f;

    public class Debris
    {
        public GameObject go;

        public GameObject prefab;

        public float removalTime;
    }

    List<Debris> toBeRemoved = new List<Debris>();

    /// <summary>
    /// Free lists keyed by the source prefab. Objects in them are inactive and no longer in
    /// toBeRemoved.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> pool = new Dictionary<GameObject, List<GameObject>>();

    public static GameObject Allocate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject result = null;

        // See if there is a free object of prefab

        if (SingleMonoBehaviour<DebrisHandler>.instance.pool.ContainsKey(prefab))
        {
            List<GameObject> free = SingleMonoBehaviour<DebrisHandler>.instance.pool[prefab];

            int n = free.Count;
            if (n > 0)
            {
                // Taking the last element avoids shifting the rest of the list.
                result = free[n - 1];

                free.RemoveAt(n - 1);

                result.transform.position = position;
                result.transform.rotation = rotation;

                result.SetActive(true);
            }
        }

        // Still null when the prefab has no key yet or its free list is empty. Either way the
        // object is then tracked for timed removal.
        if (result == null)
        {
            result = GameObject.Instantiate(prefab, position, rotation);
        }

        // Put it on the list to clean up
        SingleMonoBehaviour<DebrisHandler>.instance.toBeRemoved.Add(new Debris { go = result, prefab = prefab, removalTime = Time.time + debrisLifeTime });

        return result;
    }

    /// <summary>
    /// Deactivates the object and pushes it onto its prefab's free list, creating the list on first
    /// use. It does not remove d from toBeRemoved, so callers must do that. A destroyed object
    /// (Unity null) is only logged and is not pooled.
    /// </summary>
    void Free(Debris d)
    {
        if (d.go == null)
        {
            Debug.LogError("Debris error");
            return;
        }

        d.go.SetActive(false);

        if (!pool.ContainsKey(d.prefab))
        {
            pool.Add(d.prefab, new List<GameObject>());
        }

        pool[d.prefab].Add(d.go);
    }

    /// <summary>
    /// Linear search by reference. Logs an error and returns null for an object that was never
    /// allocated or was already freed.
    /// </summary>
    public Debris Find(GameObject go)
    {
        foreach (var d in toBeRemoved)
        {
            if (d.go == go)
            {
                return d;
            }
        }

        Debug.LogError("missing debris " + go);

        return null;
    }

    /// <summary>
    /// Returns an object before its lifetime ends. An unknown object only produces Find's error
    /// log.
    /// </summary>
    public static void Free(GameObject go)
    {
        var found = SingleMonoBehaviour<DebrisHandler>.instance.Find(go);
        if (found != null)
        {
            SingleMonoBehaviour<DebrisHandler>.instance.Free(found);
            SingleMonoBehaviour<DebrisHandler>.instance.toBeRemoved.Remove(found);
        }
    }

    void Start()
    {
        StartCoroutine(CleanupOffscreenObjects());
    }

    /// <summary>
    /// Entries whose object was destroyed are skipped, but the whole list is cleared either way.
    /// </summary>
    public void Cleanup()
    {
        foreach (var d in toBeRemoved)
        {
            if (d.go == null)
            {
                continue;
            }

            Free(d);
        }
        toBeRemoved.Clear();
    }

    public void OnDisable()
    {
        Cleanup();
    }

    IEnumerator CleanupOffscreenObjects()
    {
        while (true)
        {
            yield return new WaitForSeconds(2.0f);

            var now = Time.time;

            int n = toBeRemoved.Count;
            // Iterating backwards keeps the indices of unvisited entries valid while removals
            // shift later ones. Example: an object allocated at Time.time 5 gets removalTime 15
            // and is freed by the first check after 15, so its real lifetime is between 10 and
            // about 12 seconds.
            for (int i = n - 1; i >= 0; i--)
            {
                var d = toBeRemoved[i];
                if (now > d.removalTime)
                {
                    Free(d);
                    toBeRemoved.Remove(d);
                }
            }
        }
    }
}
