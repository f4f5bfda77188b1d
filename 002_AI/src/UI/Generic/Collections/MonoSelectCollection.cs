/*
 * Keeps an array of selectable items and lets at most one of them hold a selection through Select.
 * Select asks the target item to claim itself and, only if it does, tells every other item to
 * deselect. The array comes from the inspector, from SetItems, or from the direct children found
 * in Awake when _defineChildrenAsCollection is set. Only that last path also points each item back
 * at this collection. DisableToIndex, SelectSoonestActive and SelectByIndex are index-based
 * helpers over the same array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Generic.Collections
{
    internal sealed class MonoSelectCollection : MonoBehaviour
    {
        #region FIELDS
        
        /// <summary>
        /// Read by items in TrySelect: when true, an item whose enabled flag is false may still be
        /// selected.
        /// </summary>
        [SerializeField] private bool _allowDisabledSelection = default;
        [SerializeField] private bool _defineChildrenAsCollection = default;
        [SerializeField] private MonoSelectCollectionItem[] _monoSelectCollectionItems = default;

        private List<MonoSelectCollection> _neighbors = default;

        #endregion

        #region PROPERTIES

        internal bool allowDisabledSelection
        {
            get { return _allowDisabledSelection; }
        }

        #endregion
        
        #region UNITY CALLBACKS

        private void Awake()
        {
            Initialize();
        }

        #endregion

        #region FUNCTIONS

        private void Initialize()
        {
            if(_defineChildrenAsCollection)
                AdoptChildrenAsCollection();
        }

        /// <summary>
        /// Items up to and including index are disabled and later ones are enabled. With four items
        /// and index 1, items 0 and 1 are disabled and items 2 and 3 are enabled; index -1 enables
        /// them all.
        /// </summary>
        internal void DisableToIndex(int index)
        {
            for (int i = 0; i < _monoSelectCollectionItems.Length; i++)
            {
                MonoSelectCollectionItem item = _monoSelectCollectionItems[i];
                item.SetEnabledState(i > index);
            }
        }

        /// <summary>
        /// Only the first item whose enabled flag is set is tried. If that item refuses to claim,
        /// later enabled items are not tried, and true is still returned.
        /// </summary>
        internal bool SelectSoonestActive()
        {
            foreach (MonoSelectCollectionItem i in _monoSelectCollectionItems)
            {
                if(i.enabled)
                {
                    Select(i);
                    return true;
                }
            }

            return false;
        }

        internal bool Select(MonoSelectCollectionItem collectionItem)
        {
            bool claimed = false;

            foreach (MonoSelectCollectionItem item in _monoSelectCollectionItems)
            {
                if(collectionItem == item)
                {
                    // TrySelect returns false for an item that is already selected, so selecting
                    // the current item again returns false and leaves the others untouched.
                    claimed = item.TrySelect();
                    if(claimed) break;
                }
            }

            if(!claimed) return false;

            //Order because select is determined early, but others are declined afterwards
            foreach (MonoSelectCollectionItem item in _monoSelectCollectionItems)
            {
                if(collectionItem != item)
                    item.Deselect();
            }

            return true;
        }

        internal void SelectByIndex(int index) //NOTE: Mainly used for infinite scroll rects
        {
            // Only the upper end is clamped: index 10 in a four-item collection selects item 3.
            index = Mathf.Min(index, _monoSelectCollectionItems.Length-1);
            Select(_monoSelectCollectionItems[index]);
        }

        internal void DeselectAll()
        {
            for (int i = 0; i < _monoSelectCollectionItems.Length; i++)
            {
                _monoSelectCollectionItems[i].Deselect();
            }
        }

        /// <summary>
        /// Unlike AdoptChildrenAsCollection, this does not call SetCollection on the new items.
        /// </summary>
        internal void SetItems(MonoSelectCollectionItem[] monoSelectCollectionItems)
        {
            _monoSelectCollectionItems = monoSelectCollectionItems;
        }

        internal void AdoptChildrenAsCollection()
        {
            List<MonoSelectCollectionItem> collectionItems = new List<MonoSelectCollectionItem>();

            // Iterating a Transform visits direct children only, so deeper descendants are not
            // adopted.
            foreach (Transform t in transform)
            {
                MonoSelectCollectionItem item = t.GetComponent<MonoSelectCollectionItem>();
                if(item != null)
                {
                    collectionItems.Add(item);
                    item.SetCollection(this);
                }
            }

            _monoSelectCollectionItems = collectionItems.ToArray();
        }

        #endregion
    }
}
