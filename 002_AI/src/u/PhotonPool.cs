/*
 * Serves as Photon's prefab pool. Awake registers it with PhotonNetwork and builds two name-keyed
 * tables: pooled prefabs, whose instances are reused, and plain prefabs, which are created and
 * destroyed normally. Instantiate looks the id up in the pooled table first, then the plain one.
 * Destroy deactivates any object whose name matches a pooled prefab and keeps it for reuse. Awake
 * also hands the proxy prefabs to BellaRenChat and creates the physic materials used by
 * PlayerOrAi.
 */
using System.Collections.Generic;
using Photon.Pun;
using u;
using UnityEngine;
using System.Linq;
using EvviNex;

namespace u
{
public class PhotonPool : SingleMonoBehaviour<PhotonPool>, IPunPrefabPool
{

    public List<GameObject> pooledPrefabs;
    public List<GameObject> prefabs;
    public GameObject playerProxyMale;
    public GameObject playerProxyFemale;
    public GameObject forceFieldEffectPrefab;
    public GameObject playerNearBoundaryEffectPrefab;
    class Pool
    {
        public GameObject prefab;
        public List<GameObject> free = new List<GameObject>();
    }
    static Dictionary<string, Pool> pooledPrefabsByName;
    static Dictionary<string, GameObject> prefabsByName;

    public Material blitTextureMaterial;
    
   

    public static GameObject FindPrefab(string s)
    {
        if (pooledPrefabsByName.TryGetValue(s, out var poolable))
            return poolable.prefab;
        if (prefabsByName.TryGetValue(s, out var result))
            return result;
        return null;
    }
    public static bool avatarCustomizationInstantiated => instance != null;
    
    
    
    protected override void Awake()
    {
        base.Awake();
        PhotonNetwork.PrefabPool = this;
        
        prefabsByName = new Dictionary<string, GameObject>();
        foreach (var prefab in this.prefabs)
        {
            // Prefabs are deactivated so copies made from them start inactive. Dictionary.Add
            // throws if two prefabs share a name.
            prefab.SetActive(false);
            prefabsByName.Add(prefab.name, prefab);
        }

        pooledPrefabsByName = new Dictionary<string, Pool>();
        foreach (var prefab in this.pooledPrefabs)
        {
            prefab.SetActive(false);
            pooledPrefabsByName.Add(prefab.name, new Pool{prefab = prefab});
        }
        
        // Returning here leaves the proxy prefabs and physic materials unset, although the pool is
        // registered and both tables are already built.
        if (AvatarCustomizationController.instance == null)
        {
            Debug.LogError("Missing Scene objects, quit?");
            return;
        }
        
        BellaRenChat.femaleProxyPrefab = playerProxyFemale;
        BellaRenChat.maleProxyPrefab = playerProxyMale;
        
        UGen.ExecuteWhen(() => !InventoryManager.GadgetRecordCache.IsNullOrEmpty(), InventoryManager.UpdateGadgetRuntimeData);
            
        PlayerOrAi.deadMaterial = new PhysicMaterial
        {
            bounciness = .4f,
            dynamicFriction = .4f,
            staticFriction = .6f,
            bounceCombine = PhysicMaterialCombine.Average,
            frictionCombine = PhysicMaterialCombine.Maximum,
            hideFlags = HideFlags.HideAndDontSave
        };

        // Zero friction with Minimum combining gives zero friction against any collider. The dead
        // material's Maximum combining keeps at least its own 0.4 dynamic and 0.6 static friction.
        PlayerOrAi.defaultMaterial = new PhysicMaterial
        {
            bounciness = .4f,
            dynamicFriction = 0,
            staticFriction = 0,
            frictionCombine = PhysicMaterialCombine.Minimum,
            bounceCombine = PhysicMaterialCombine.Average,
            hideFlags = HideFlags.HideAndDontSave
        };
    }
        
    public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
    {
        if (pooledPrefabsByName.TryGetValue(prefabId, out var poolable))
        {
            var index = poolable.free.Count; //Avoid unnecessary traversals
            if (index > 0)
            {
                index--;
                
                // Free objects were deactivated in Destroy and come back that way, only moved to
                // the new pose.
                var go = poolable.free[index];
                poolable.free.RemoveAt(index);
                var gotr = go.transform;
                gotr.position = position;
                gotr.rotation = rotation;
                return go;
            }
            
            var instance = Instantiate(poolable.prefab, position, rotation);
            // The name is set to the id because Destroy finds the pool by name; otherwise the copy
            // would carry Unity's "(Clone)" suffix and be destroyed instead of pooled.
            instance.name = prefabId;
            return instance;

        }
        if (prefabsByName.TryGetValue(prefabId, out var result))
            return Instantiate(result, position, rotation);
        Debug.LogError("Missing photon Prefab: " + prefabId);
        return null;
    }

    public void Destroy(GameObject gameObject)
    {
        var n = gameObject.name;
        if (pooledPrefabsByName.TryGetValue(n, out var poolable))
        {
            gameObject.SetActive(false);
            poolable.free.Add(gameObject);
        }
        else
            UnityEngine.Object.Destroy(gameObject);
    }
}
}
