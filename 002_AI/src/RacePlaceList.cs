/*
 * Shows race standings as a row of portrait items. Populate must run first to store the
 * ugid-to-sprite map, because Sort looks each ranked ugid up in it. Sort then fills items in rank
 * order and points the position constraint's first source at the local player's item. ClearAll
 * resets every item to its fallback image.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

internal sealed class RacePlaceList : SingleMonoBehaviour<RacePlaceList>
{
    [SerializeField] private Components _components;
    [SerializeField] private Data _data = new Data();

    [System.Serializable]
    private class Components
    {
        [SerializeField, Header("Items")] internal List<RacePlaceListItem> placeListItems;
        [SerializeField, Header("Indications")] internal UnityEngine.Animations.PositionConstraint positionConstraint;
    }

    [System.Serializable]
    private class Data
    {
        internal Dictionary<int, Sprite> uGIDSpriteMap;
    }

    internal void Populate(Dictionary<int, Sprite> uGIDSpriteMap)
    {
        _data.uGIDSpriteMap = uGIDSpriteMap;
    }

    internal void Sort(List<int> uGIDsByRank)
    {
        int i = 0;

        foreach (int ugid in uGIDsByRank)
        {
            // Ranks beyond the number of items are dropped, and items past the ranked count keep
            // whatever they showed before.
            if (i >= _components.placeListItems.Count) return;

            Sprite sprite = null;

            // A missing ugid leaves sprite null, which the item replaces with its fallback image.
            _data.uGIDSpriteMap.TryGetValue(ugid, out sprite);

            var isLocalPlayer = ugid == LoginManager.user.ugid;

            _components.placeListItems[i].Set(this, sprite, isLocalPlayer);

            if (isLocalPlayer)
            {
                SetPlaceBeaconAnchor(_components.placeListItems[i].gameObject.transform);
            }

            i++;
        }
    }

    internal void ClearAll()
    {
        foreach (var item in _components.placeListItems)
        {
            item.Clear();
        }
    }

    /// <summary>
    /// Overwrites source slot 0 with weight 1, pointing the constraint at the given item.
    /// </summary>
    private void SetPlaceBeaconAnchor(Transform transform)
    {
        var cs = new UnityEngine.Animations.ConstraintSource();
        cs.weight = 1;
        cs.sourceTransform = transform;

        _components.positionConstraint.SetSource(0, cs);
    }
}
