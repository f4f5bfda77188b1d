/*
 * Shows queued text messages one at a time in a single notification. Enqueue shows a message at
 * once only when nothing is on screen. The show and dismiss UnityEvents drive the animations, and
 * the animations call UE_TryShowNext to move on. When the queue runs out, the object marks itself
 * ready and deactivates.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace UI.Systems.Social.Notifications {
    internal sealed class DismissableNotification : MonoBehaviour {
        [InfoBox("On show is to play an animation and invoke a hide animation with a delay, dismiss is to stop all animations and then start a hide animation ( without a delay) (each hide animation needs to try show next on completion)")]

        [SerializeField] TextMeshProUGUI _text;
        [SerializeField] UnityEvent _onShow;
        [SerializeField] UnityEvent _onDismiss;

        Queue<string> queue = new Queue<string>();
        bool _ready = true; //  This is so its fully visible, albeit hidden. Starting with hidden breaks complete callbacks in animation events

        internal void Enqueue(string text) {
            queue.Enqueue(text);
            // While a message is showing, _ready is false, so the new text only waits in the
            // queue.
            if (_ready) {
                UE_TryShowNext();
            }
        }

        public void UE_TryShowNext() {
            // With nothing left to show, the notification is marked ready again, so the next
            // Enqueue displays its text immediately.
            if(queue.Count == 0) {
                _ready = true;
                gameObject.SetActive(false);
                return;
            }

            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }

            _ready = false;
            string text = queue.Dequeue();
            _text.text = text;
            _onShow.Invoke();
        }

        public void UE_Dismiss() {
            // The queue is cleared before the dismiss animation runs. The UE_TryShowNext that
            // follows therefore finds it empty and deactivates the notification.
            queue.Clear();
            _onDismiss.Invoke();
        }

        internal void ClearQueue() => queue.Clear();
    }
}
