using System.Collections.Generic;
using UnityEngine;

namespace UI.Generic
{
    internal sealed class IconDescriptionPairSet : MonoBehaviour
    {
        [SerializeField] private IconDescriptionPair _IconDescriptionButtonPrefab;

        internal IconDescriptionPair CreateNewItem()
        {
            var id = Instantiate(_IconDescriptionButtonPrefab.gameObject, base.transform) as GameObject;
            id.transform.localScale = _IconDescriptionButtonPrefab.transform.localScale;
            var iconDescriptionPair = id.GetComponent<IconDescriptionPair>();
            return iconDescriptionPair;
        }

        private List<IconDescriptionPair> _items = new List<IconDescriptionPair>();
    }
}
