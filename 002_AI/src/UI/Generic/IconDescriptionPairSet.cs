/*
 * Spawns copies of a prefab row as children of this object and hands back each row's component so
 * the caller can fill in its icon and text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Generic
{
    internal sealed class IconDescriptionPairSet : MonoBehaviour
    {
        [SerializeField] private IconDescriptionPair _IconDescriptionButtonPrefab;

        internal IconDescriptionPair CreateNewItem()
        {
            var itemObject = Instantiate(_IconDescriptionButtonPrefab.gameObject, base.transform);
            // Resets local scale to the prefab's, since parenting during Instantiate can change
            // it.
            itemObject.transform.localScale = _IconDescriptionButtonPrefab.transform.localScale;
            var iconDescriptionPair = itemObject.GetComponent<IconDescriptionPair>();
            return iconDescriptionPair;
        }

        private List<IconDescriptionPair> _items = new List<IconDescriptionPair>();
    }
}
