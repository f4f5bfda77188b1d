/*
 * Checks that the push notification manager subscribes to its topic on startup, runs the intent
 * action whose id matches a message's "notification_id", ignores messages from other topics, and
 * still shows the body text when the id is unknown or absent. The manager is built through the
 * engine host with its private intent-action array filled by reflection. Fake Firebase messages
 * are delivered in two rounds, and one engine frame is stepped before each round of asserts.
 */
using System.Collections.Generic;
using Firebase.Messaging;
using TMPro;
using UI.Systems.PushNotifications;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.Social
{
    public class S4_Tests : EngineTest
    {
        [Fact]
        public void S4_PushTopicAndIntentMapping()
        {
            // Resets static state shared with other tests: Firebase is enabled and the singleton
            // is cleared, so the component added below starts with no previous instance set.
            UGen.firebaseDisabled = false; PushNotificationManager.instance = null;
            var opened = new List<string>();
            PushNotificationManager push = null;
            EngineHost.Build(() =>
            {
                push = Add<PushNotificationManager>();
                // The element type of the private array is read from the field by reflection, so
                // entries of that type can be created and stored without naming the type.
                var t = typeof(PushNotificationManager).GetField("_intentActions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType;
                var actions = System.Array.CreateInstance(t.GetElementType(), 2);
                foreach (var (i, id) in new[] { (0, "shop"), (1, "mail") })
                {
                    // Each action gets its own UnityEvent whose listener appends the action's id,
                    // so `opened` records which actions fired and in what order.
                    var a = System.Activator.CreateInstance(t.GetElementType(), true); var ev = new UnityEvent();
                    ev.AddListener(() => opened.Add(id)); Set(a, "id", id); Set(a, "onCalled", ev); actions.SetValue(a, i);
                }
                Set(push, "_intentActions", actions);
                // A text component is supplied because the asserts read the last shown body from
                // it.
                Set(push, "_text", new GameObject("text").AddComponent<TextMeshProUGUI>());
            });
            Assert.Contains(PushNotificationManager.NOTIFICATION_TOPIC, FirebaseMessaging.Topics);   // Awake subscribed

            FirebaseMessage Msg(string from, string body, string id)
            {
                var m = new FirebaseMessage { From = from, Notification = new FirebaseNotification { Body = body } };
                if (id != null) m.Data["notification_id"] = id;
                return m;
            }
            FirebaseMessaging.DeliverMessage(Msg(PushNotificationManager.NOTIFICATION_TOPIC, "Sale on!", "shop"));
            FirebaseMessaging.DeliverMessage(Msg("/topics/admin", "not ours", "mail"));            // another topic: ignored
            FirebaseMessaging.DeliverMessage(Msg(PushNotificationManager.NOTIFICATION_TOPIC, "Hello", "nope")); // unknown id: text only
            // After this step, the three messages above have fired exactly one action ("shop"),
            // and the text holds the last body delivered on our topic ("Hello").
            EngineHost.Step(1);
            Assert.Equal(new[] { "shop" }, opened);
            Assert.Equal("Hello", Get<TextMeshProUGUI>(push, "_text").text);
            FirebaseMessaging.DeliverMessage(Msg(PushNotificationManager.NOTIFICATION_TOPIC, "You've got mail", "mail"));
            FirebaseMessaging.DeliverMessage(Msg(PushNotificationManager.NOTIFICATION_TOPIC, "No id", null));
            EngineHost.Step(1);
            Assert.Equal(new[] { "shop", "mail" }, opened);
            Assert.Equal("No id", Get<TextMeshProUGUI>(push, "_text").text);
            // Unhooks the handler from the static MessageReceived event, so messages delivered by
            // later tests do not reach this manager.
            FirebaseMessaging.MessageReceived -= push.OnMessageReceived;
        }
    }
}
