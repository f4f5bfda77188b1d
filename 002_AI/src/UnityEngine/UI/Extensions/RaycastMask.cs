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
            this._sprite = this._image.sprite;

            RectTransform transform = (RectTransform)this.gameObject.transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)this.gameObject.transform, sp, eventCamera, out Vector2 local);
            Vector2 vector = new Vector2(local.x + (transform.pivot.x * transform.rect.width), local.y + (transform.pivot.y * transform.rect.height));
            Rect textureRect = this._sprite.textureRect;
            Rect rect2 = transform.rect;
            int x = 0;
            int y = 0;
            switch (this._image.type)
            {
                case Image.Type.Sliced:
                    {
                        Vector4 border = this._sprite.border;
                        if (vector.x < border.x)
                        {
                            x = Mathf.FloorToInt(textureRect.x + vector.x);
                        }
                        else if (vector.x > (rect2.width - border.z))
                        {
                            x = Mathf.FloorToInt((textureRect.x + textureRect.width) - (rect2.width - vector.x));
                        }
                        else
                        {
                            x = Mathf.FloorToInt(textureRect.x + border.x + (((vector.x - border.x) / (((rect2.width - border.x) - border.z))) * (((textureRect.width - border.x) - border.z))));
                        }
                        if (vector.y < border.y)
                        {
                            y = Mathf.FloorToInt(textureRect.y + vector.y);
                        }
                        else if (vector.y > (rect2.height - border.w))
                        {
                            y = Mathf.FloorToInt((textureRect.y + textureRect.height) - (rect2.height - vector.y));
                        }
                        else
                        {
                            y = Mathf.FloorToInt(textureRect.y + border.y + (((vector.y - border.y) / (((rect2.height - border.y) - border.w))) * (((textureRect.height - border.y) - border.w))));
                        }
                        break;
                    }
                default:
                    {
                        x = Mathf.FloorToInt(textureRect.x + ((textureRect.width * vector.x) / rect2.width));
                        y = Mathf.FloorToInt(textureRect.y + ((textureRect.height * vector.y) / rect2.height));
                        break;
                    }
            }
            try
            {
                return this._sprite.texture.GetPixel(x, y).a > 0f;
            }
            catch (UnityException)
            {
                Debug.LogWarning("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
                Destroy(this);
                return false;
            }
        }
    }
}
