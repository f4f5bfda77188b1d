/*
 * Listens for Firebase Cloud Messaging messages on one topic, shows each notification's body in a
 * text field, and runs inspector-configured UnityEvents chosen by an id in the message data. Awake
 * subscribes and hooks the handler unless Firebase is disabled, so with it disabled nothing is
 * received.
 */
using UnityEngine;
using UnityEngine.Events;
using Firebase.Messaging;
using System.Threading.Tasks;
using System;
using TMPro;

namespace UI.Systems.PushNotifications
{
    internal sealed class PushNotificationManager : SingleMonoBehaviour<PushNotificationManager>
    {
        /// <summary>
        /// A class that maps a string id to an event
        /// </summary>
        [Serializable]
        private class IntentAction
        {
            [SerializeField] internal string id;
            [SerializeField] internal UnityEvent onCalled;
        }

        internal const string NOTIFICATION_TOPIC = "/topics/notifications";

        private const string NOTIFICATION_ID = "notification_id";

        [SerializeField] IntentAction[] _intentActions;
        [SerializeField] TextMeshProUGUI _text;

        protected override void Awake()
        {
            base.Awake();
            if (!UGen.firebaseDisabled)
            {
                FirebaseMessaging.SubscribeAsync(NOTIFICATION_TOPIC).ContinueWith((Task task) => {
                });

                FirebaseMessaging.MessageReceived += OnMessageReceived;
            }
        }

        public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            FirebaseMessage message = e.Message;
            // Messages from any other sender or topic are dropped before touching the UI.
            if (message.From != NOTIFICATION_TOPIC)
            {
                return;
            }

            _text.text = message.Notification.Body;

            // Messages without this key still update the text but trigger no action.
            if (message.Data.ContainsKey(NOTIFICATION_ID))
            {
                var notificationId = message.Data[NOTIFICATION_ID];
                HandleIntent(notificationId);
            }
        }

        private void HandleIntent(string id)
        {
            // The first action whose id matches runs; an unknown id does nothing.
            var intent = Array.Find(_intentActions, i => i.id == id);
            if (intent == null)
            {
                return;
            }

            intent.onCalled.Invoke();
        }
    }

}
