/*
 * A reusable UI row that pairs an image with a TextMeshPro label; callers replace the sprite, the
 * text, or both at once through SetAll.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Generic
{
    internal sealed class IconDescriptionPair : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private TextMeshProUGUI _descriptionText;

        internal void SetIcon(Sprite sprite)
        {
            _image.sprite = sprite;
        }

        internal void SetDescription(string text)
        {
            _descriptionText.text = text;
        }

        internal void SetAll(Sprite sprite, string description)
        {
            _image.sprite = sprite;
            _descriptionText.text = description;
        }
    }
}
