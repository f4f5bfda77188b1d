/*
 * One selectable entry of a MonoSelectCollection. A pointer click goes through the owning
 * collection's Select, which calls back into TrySelect here and calls Deselect on the siblings.
 * Selection and enabled state are kept in private flags and announced through inspector
 * UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI.Generic.Collections
{
    internal class MonoSelectCollectionItem : MonoBehaviour, IPointerClickHandler
    {
        #region FIELDS
        
        private MonoSelectCollection _collection = default;
        [SerializeField] private UnityEvent _onSelect = default;
        [SerializeField] private UnityEvent _onDeselect = default;
        [SerializeField] private UnityEvent _onDisabled = default;
        [SerializeField] private UnityEvent _onEnabled = default;

        internal UnityAction onSelect = ()=>{};
        private bool _enabled = true;
        private bool _selected = default;

        /// <summary>
        /// Defaults to false, and TrySelect refuses while it is false, so the item cannot be
        /// selected until some code sets it to true.
        /// </summary>
        internal bool claimable = default;
        private UnityAction _onClickCallback = ()=>{};

        #endregion

        #region PROPERTIES

        internal MonoSelectCollection parentCollection
        {
            get { return _collection; }
        }

        internal bool enabled
        {
            get { return _enabled; }
        }

        #endregion

        #region UNITY CALLBACKS
        
        private void Awake()
        {
            Initialize();
        }

        public void OnPointerClick(PointerEventData pointerEventData)
        {
            SelectFromCollection();
        }

        #endregion

        #region FUNCTIONS

        private void Initialize()
        {
            // Binds the onSelect delegate as it stands at Awake; a delegate assigned to onSelect
            // later is not reached through _onSelect.
            _onSelect.AddListener(onSelect.Invoke);
        }

        internal void SelectFromCollection()
        {
            _collection.Select(this);
        }

        /// <summary>
        /// Refuses when not claimable, when disabled unless the collection allows disabled
        /// selection, or when already selected. On success the inspector event fires before the
        /// click callbacks.
        /// </summary>
        internal virtual bool TrySelect()
        {
            if(!claimable) return false;
            if(!_enabled && !_collection.allowDisabledSelection) return false;
            if(_selected) return false;

            _selected = true;
            _onSelect.Invoke();
            _onClickCallback.Invoke();
            return true;
        }

        internal virtual void Deselect()
        {
            // Only a selected item raises _onDeselect, so deselecting every sibling raises the
            // event only on the one that was selected.
            if(!_selected) return;
    
            _selected = false;
            _onDeselect.Invoke();
        }

        internal void SetEnabledState(bool state)
        {
            // The matching event fires on every call, even when the state does not change.
            _enabled = state;

            if(state) _onEnabled.Invoke();
            else _onDisabled.Invoke();
        }

        internal void SetCollection(MonoSelectCollection collection)
        {
            _collection = collection;
        }

        internal void SetClickCallback(UnityAction unityAction)
        {
            // Callbacks accumulate: each call adds another one rather than replacing the previous
            // one.
            _onClickCallback += unityAction;
        }

        #endregion
    }
}
