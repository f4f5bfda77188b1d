/*
 * Looks up sprites by string id in a serialized list and returns _fallbackSprite when no entry
 * matches; entries can be added and removed at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Generic.Collections
{
    internal sealed class Texture2DCollection : MonoBehaviour
    {
        #region FIELDS
        
        [SerializeField] private List<SpriteReference> _texture2DReference = new List<SpriteReference>();
        [SerializeField] private Sprite _fallbackSprite = default;

        #endregion

        #region FUNCTIONS

        internal void AddTexture(string id, Sprite Sprite)
        {
            SpriteReference reference = new SpriteReference(id, Sprite);
            // Duplicate ids are accepted. Lookups use Find, so only the earliest entry with a
            // given id is ever returned.
            _texture2DReference.Add(reference); //NOTE: Assumes that no preference is required.
        }
        
        internal void RemoveTextureById(string id)
        {
            // Removes only the first match. When there is no match, Find yields null and Remove
            // leaves the list unchanged.
            SpriteReference reference = _texture2DReference.Find(t => t.id == id);
            _texture2DReference.Remove(reference);
        }

        internal Sprite GetSpriteById(string id)
        {
            SpriteReference reference = _texture2DReference.Find(s => s.id == id);
            if(reference == null) return _fallbackSprite;
            return reference.sprite;
        }

        #endregion
        
        #region SUBCLASSES

        [System.Serializable]
        private class SpriteReference
        {
            [SerializeField] internal string id = default;
            [SerializeField] internal Sprite sprite = default;

            public SpriteReference(string id, Sprite sprite)
            {
                this.id = id;
                this.sprite = sprite;
            }
        }

        #endregion
    }
}
