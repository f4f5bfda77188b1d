/*
 * Emoji picker button: Populate stores a click callback and sets the image sprite, and UE_Click
 * invokes that callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Chat
{
    internal sealed class ChatEmojiButton : MonoBehaviour
    {
        [SerializeField] Image _image;
        Action _clickCallback;

        internal void Populate(Action clickCallback, Sprite sprite)
        {
            _clickCallback = clickCallback;
            _image.sprite = sprite;
        }
        
        public void UE_Click()
        {
            _clickCallback();
        }
    }
}
