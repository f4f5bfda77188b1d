/*
 * Rebuilds the outpost instance rows each time the list is enabled. The old rows are destroyed
 * first, then player counts are requested. Each result with a nonzero count gets a new row, and a
 * zero count goes to Sort instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OutpostInstanceOptionList : SingleMonoBehaviour<OutpostInstanceOptionList>
{
    [SerializeField]
    Components _components;
    [SerializeField]
    Prefabs _prefabs;

    protected override void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        Clear();
        // Rows are added inside the callback, so they appear when the counts arrive, not during
        // Refresh itself.
        u.BellaRenFirebase.GetOutpostPlayerCounts((i) =>
            {
                if (i.playerCount != 0)
                    CreateOption((byte)i.id, (byte)i.playerCount);
                else
                    Sort();
            }
        );
    }

    OutpostInstanceOption CreateOption(byte instanceId, byte players)
    {
        // The row is added to instances before it is populated, so Clear can destroy it on the
        // next refresh.
        var o = Instantiate(_prefabs.instance.gameObject, _components.instanceContainer).GetComponent<OutpostInstanceOption>();
        _components.instances.Add(o);
        o.Populate(instanceId, players);
        return o;
    }

    void Clear()
    {
        foreach (var instance in _components.instances)
            Destroy(instance.gameObject);
        // The list is emptied after destroying, so it keeps no references to destroyed rows.
        _components.instances.Clear();
    }

    void Sort()
    {
        
    }

    [System.Serializable]
    class Components
    {
        [SerializeField]
        public RectTransform instanceContainer;
        internal List<OutpostInstanceOption> instances = new List<OutpostInstanceOption>();
    }

    [System.Serializable]
    class Prefabs
    {
        [SerializeField]
        public OutpostInstanceOption instance;
    }
}
