/*
 * Lets a UI Image accept raycasts only where its sprite is not fully transparent. The point is
 * converted into the rect and mapped to a texture pixel, with nine-slice borders handled for
 * Sliced images. The hit passes only if that pixel's alpha is above zero.
 */
using System;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/Raycast Mask"), RequireComponent(typeof(RectTransform)), RequireComponent(typeof(Image))]
    public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
    {
        private Image _image;
        private Sprite _sprite;

        private void Start()
        {
            this._image = GetComponent<Image>();
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Read on every call so that a swapped sprite is honored. _image is set in Start,
            // which must have run first.
            this._sprite = this._image.sprite;

            RectTransform rectTransform = (RectTransform)this.gameObject.transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)this.gameObject.transform, sp, eventCamera, out Vector2 local);
            // Moves the pivot-relative point to the rect's bottom-left: width 100 with pivot x 0.5
            // turns local x -50 into 0.
            Vector2 point = new Vector2(local.x + (rectTransform.pivot.x * rectTransform.rect.width), local.y + (rectTransform.pivot.y * rectTransform.rect.height));
            Rect textureRect = this._sprite.textureRect;
            Rect rect = rectTransform.rect;
            int x = 0;
            int y = 0;
            switch (this._image.type)
            {
                case Image.Type.Sliced:
                    {
                        // Border is left, bottom, right, top. Corners map one to one and the
                        // middle stretches. Example: a rect 200 wide with borders 10 and 10 and a
                        // texture rect at x 0 with width 40 maps point x 105 to 10 + (95 / 180) *
                        // 20 ≈ 20.6, so pixel 20.
                        Vector4 border = this._sprite.border;
                        if (point.x < border.x)
                        {
                            x = Mathf.FloorToInt(textureRect.x + point.x);
                        }
                        else if (point.x > (rect.width - border.z))
                        {
                            x = Mathf.FloorToInt((textureRect.x + textureRect.width) - (rect.width - point.x));
                        }
                        else
                        {
                            x = Mathf.FloorToInt(textureRect.x + border.x + (((point.x - border.x) / (((rect.width - border.x) - border.z))) * (((textureRect.width - border.x) - border.z))));
                        }
                        if (point.y < border.y)
                        {
                            y = Mathf.FloorToInt(textureRect.y + point.y);
                        }
                        else if (point.y > (rect.height - border.w))
                        {
                            y = Mathf.FloorToInt((textureRect.y + textureRect.height) - (rect.height - point.y));
                        }
                        else
                        {
                            y = Mathf.FloorToInt(textureRect.y + border.y + (((point.y - border.y) / (((rect.height - border.y) - border.w))) * (((textureRect.height - border.y) - border.w))));
                        }
                        break;
                    }
                default:
                    {
                        // Proportional mapping: a texture 64 wide on a rect 128 wide maps point x
                        // 32 to 16 past textureRect.x.
                        x = Mathf.FloorToInt(textureRect.x + ((textureRect.width * point.x) / rect.width));
                        y = Mathf.FloorToInt(textureRect.y + ((textureRect.height * point.y) / rect.height));
                        break;
                    }
            }
            try
            {
                return this._sprite.texture.GetPixel(x, y).a > 0f;
            }
            catch (UnityException)
            {
                // GetPixel throws for an unreadable texture. The component then removes itself and
                // rejects this hit, and later raycasts are not filtered by it.
                Debug.LogWarning("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
                Destroy(this);
                return false;
            }
        }
    }
}
