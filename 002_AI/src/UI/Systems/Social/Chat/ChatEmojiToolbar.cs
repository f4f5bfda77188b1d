/*
 * Drives the emoji toolbar. Its toggle asks the chat manager's general chat to show or hide the
 * emoji window, and that chat calls back OnEmojiWindowShown or OnEmojiWindowHidden. Those
 * callbacks fire the inspector events and swap the background, icon and chevrons between open and
 * closed colors. Awake starts the toolbar in closed colors.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Chat
{
    public class ChatEmojiToolbar: MonoBehaviour
    {
        #region Structs
        [Serializable]
        class Components
        {
            [SerializeField] public ChatEmojiWindow chatEmojiWindow;
            [SerializeField] public TopTaperedRectangle background;
            [SerializeField] public Image icon;
            [SerializeField] public Image leftChevron;
            [SerializeField] public Image rightChevron;
            [SerializeField] public Color bgColorOpen;
            [SerializeField] public Color bgColorClosed;
            [SerializeField] public Color iconColorOpen;
            [SerializeField] public Color iconColorClosed;

        }
        [Serializable]
        class Events
        {
            [SerializeField] internal UnityEngine.Events.UnityEvent onShow;
            [SerializeField] internal UnityEngine.Events.UnityEvent onHide;
        }
        #endregion

        [SerializeField] Components _components;
        [SerializeField] Events _events;
        
        private System.Collections.Generic.List<ChatAllPlayersListItem> _listItems = 
            new System.Collections.Generic.List<ChatAllPlayersListItem>();
        public void Awake()
        {
            SetClosedColors();
        }

        /// <summary>
        /// Closed and open colors always change the background, icon and both chevrons together.
        /// </summary>
        private void SetClosedColors()
        {
            _components.background.color = _components.bgColorClosed;
            _components.icon.color = _components.iconColorClosed;
            _components.leftChevron.color = _components.iconColorClosed;
            _components.rightChevron.color = _components.iconColorClosed;
        }
        
        private void SetOpenColors()
        {
            _components.background.color = _components.bgColorOpen;
            _components.icon.color = _components.iconColorOpen;
            _components.leftChevron.color = _components.iconColorOpen;
            _components.rightChevron.color = _components.iconColorOpen;
        }

        public void UE_ToggleEmojiWindow()
        {
            // Acts on the general chat returned by the manager, not on a chat that holds this
            // toolbar.
            SingleWindow<ChatManager>.instance.GetGeneralChat().ToggleEmojiWindow();
        }
        
        public void OnEmojiWindowShown()
        {
            _events.onShow.Invoke();
            SetOpenColors();
        }

        /// <summary>
        /// After onHide fires, it hides the window it references itself, then restores the closed
        /// colors.
        /// </summary>
        public void OnEmojiWindowHidden()
        {
            _events.onHide.Invoke();
            _components.chatEmojiWindow.Hide();
            SetClosedColors();
        }
    }
}
