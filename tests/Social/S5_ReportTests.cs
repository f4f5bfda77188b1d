/*
 * Drives the report window against a local game server through a player report, a bug report, a
 * map report and a submit the server refuses. The window's private settings are built with
 * reflection helpers that resolve nested types by dotted path and create them with non-public
 * constructors. These settings are the texts, components, prefabs, and the field listings with
 * their categories and reasons. Each submit is followed by polling until the server has stored the
 * report, and the stored kind and fields are compared with what the form held. The last submit
 * uses an unknown token and checks that the window closes and the server keeps three reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI.Systems.Social.Chat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Social
{
    public class S5_Tests : EngineTest
    {
        /// <summary>
        /// Each test instance starts its own server and Dispose stops it before the base cleanup,
        /// so stored reports never carry over between tests.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { srv.Stop(); base.Dispose(); }

        /// <summary>
        /// Fill sets each named member in the order given and returns the same object, so New calls
        /// can be nested inside one another.
        /// </summary>
        static object Fill(object o, params (string name, object value)[] values) { foreach (var (n, v) in values) Set(o, n, v); return o; }
        /// <summary>
        /// The `true` argument lets Activator use a non-public parameterless constructor, so nested
        /// types without a public one can still be created.
        /// </summary>
        static object New(Type outer, string nested, params (string, object)[] values) => Fill(Activator.CreateInstance(Nested(outer, nested), true), values);
        /// <summary>
        /// Resolves a dotted path one level at a time. For example, "Listings.Field.Input" looks up
        /// Listings in the outer type, then Field in Listings, then Input in Field. A name not
        /// found yields null, and any later step then throws.
        /// </summary>
        static Type Nested(Type outer, string path) { foreach (var n in path.Split('.')) outer = outer.GetNestedType(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public); return outer; }
        /// <summary>
        /// Builds an array of the nested element type, not object[], because the fields it is
        /// assigned to have that exact array type.
        /// </summary>
        static Array Arr(Type outer, string nested, params object[] items) { var a = Array.CreateInstance(Nested(outer, nested), items.Length); for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i); return a; }
        /// <summary>
        /// Parses a member name of a nested enum; for example, ("Listings.FieldType", "PlayerName")
        /// gives that enum's PlayerName value.
        /// </summary>
        static object Enum(Type outer, string nested, string value) => System.Enum.Parse(Nested(outer, nested), value);
        static GameObject Go(string n = "go") => new GameObject(n);
        static TMP_InputField Input() { var i = Go("in").AddComponent<TMP_InputField>(); i.textComponent = Go("t").AddComponent<TextMeshProUGUI>(); return i; }

        [Fact]
        public void S5_ReportPlayerAndBug()
        {
            // Clears static window stacks and singletons left by earlier tests, so the windows
            // created here become the registered instances.
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear();
            SingleWindow<ModalWindow>.instance = null; SingleWindow<ReportManager>.instance = null; SingleWindow<ChatManager>.instance = null;
            SingleMonoBehaviour<GameStateManager>.instance = null;
            Add<GameStateManager>(); Add<ModalWindow>().gameObject.SetActive(false); Add<u.Server>();
            SingleWindow<LevelUpScreen>.instance = null; Add<LevelUpScreen>().gameObject.SetActive(false);
            var chatGo = Go("Chat"); chatGo.SetActive(false);
            var chat = chatGo.AddComponent<ChatManager>(); SingleWindow<ChatManager>.instance = chat;
            // The components value is read, its chatList set, and the value written back. The
            // write-back matters if _components is a struct, since reading it then yields a copy.
            var cc = Get<object>(chat, "_components"); Set(cc, "chatList", chatGo.AddComponent<ChatList>()); Set(chat, "_components", cc);
            GameServer.PlayerRec me, bob;
            // Ada is the signed-in player because her token is set; Bob is the player reported
            // below.
            lock (srv.State) { me = srv.State.CreatePlayer("Ada"); bob = srv.State.CreatePlayer("Bob"); LoginManager.SetToken(srv.State.NewToken(me), true); }

            var go = Go("Report"); go.SetActive(false);
            var rm = go.AddComponent<ReportManager>();
            var T = typeof(ReportManager);
            // The thank-you text carries the "#" insert marker. The player-report assert later
            // expects "R" followed by the server's report id in the shown text.
            Set(rm, "_dynamics", New(T, "Dynamics", ("thankYouText", "Thanks #"), ("thankYouReportNumberInsert", "#")));
            var thanks = Go("Thanks"); var sending = Go("Sending"); var form = Go("Form");
            var thanksText = Go().AddComponent<TextMeshProUGUI>();
            var submit = Go("Submit").AddComponent<Button>();
            Set(rm, "_components", New(T, "Components", ("backButton", Go()), ("reasonContainer", Go()), ("additionalActionPage", Go()), ("thankYouPage", thanks),
                ("formContainer", form), ("buttonContainer", Go().transform), ("categoryScrollRect", Go().AddComponent<ScrollRect>()), ("submitButton", submit),
                ("additionalActionText", Go().AddComponent<TextMeshProUGUI>()), ("thankYouText", thanksText), ("sendingScreen", sending)));
            var btn = Go("ReasonButton").AddComponent<Button>();
            // Reason button prefab; each reason's spawned copy is read back later through the
            // reason's buttonInstance field to simulate a click.
            Set(rm, "_prefabs", New(T, "Prefabs", ("reasonButton", btn), ("reasonPrefabText", btn.gameObject.AddComponent<TextMeshProUGUI>())));
            var FT = "Listings.FieldType";
            var nameIn = Input(); var descIn = Input(); var mapIn = Input();
            // All three fields are required. PlayerName and MapName auto-fill their inputs, and
            // the Description input is marked as the comments input, which is why its text is
            // stored under "comments".
            var fields = Arr(T, "Listings.Field",
                New(T, "Listings.Field", ("type", Enum(T, FT, "PlayerName")), ("required", true), ("listObject", Go()), ("inputs", Arr(T, "Listings.Field.Input",
                    New(T, "Listings.Field.Input", ("autoFillType", Enum(T, "Listings.Field.AutoFillType", "PlayerName")), ("input", nameIn))))),
                New(T, "Listings.Field", ("type", Enum(T, FT, "Description")), ("required", true), ("listObject", Go()), ("inputs", Arr(T, "Listings.Field.Input",
                    New(T, "Listings.Field.Input", ("comments", true), ("input", descIn))))),
                New(T, "Listings.Field", ("type", Enum(T, FT, "MapName")), ("required", true), ("listObject", Go()), ("inputs", Arr(T, "Listings.Field.Input",
                    New(T, "Listings.Field.Input", ("autoFillType", Enum(T, "Listings.Field.AutoFillType", "MapName")), ("input", mapIn))))));
            // The list type is closed over the enum at runtime, because FieldType is only
            // reachable through reflection here.
            var ftList = typeof(List<>).MakeGenericType(Nested(T, FT));
            // Fields builds the list of field types a reason shows; for example, Fields("MapName",
            // "Description") shows the map and comment inputs.
            object Fields(params string[] f) { var l = (System.Collections.IList)Activator.CreateInstance(ftList); foreach (var x in f) l.Add(Enum(T, FT, x)); return l; }
            var cheat = New(T, "Listings.Category.Reason", ("name", "Cheating"), ("includeCommonsChatLog", true), ("fields", Fields("PlayerName", "Description")));
            var crash = New(T, "Listings.Category.Reason", ("name", "Crash"), ("fields", Fields("Description")));
            var rude = New(T, "Listings.Category.Reason", ("name", "Offensive"), ("fields", Fields("MapName", "Description")));
            // The three categories map to the Player, Bug and Arena endpoints. Only the player and
            // map categories have an auto-selection type, which ReportPlayer and ReportMap use
            // below.
            var cats = Arr(T, "Listings.Category",
                New(T, "Listings.Category", ("id", "player"), ("selection", Go()), ("autoSelectionType", Enum(T, "Listings.Category.AutoSelectionType", "Player")),
                    ("reportEndpointType", Enum(T, "ReportEndpointType", "Player")), ("reasons", Arr(T, "Listings.Category.Reason", cheat))),
                New(T, "Listings.Category", ("id", "bug"), ("selection", Go()), ("reportEndpointType", Enum(T, "ReportEndpointType", "Bug")), ("reasons", Arr(T, "Listings.Category.Reason", crash))),
                New(T, "Listings.Category", ("id", "map"), ("selection", Go()), ("autoSelectionType", Enum(T, "Listings.Category.AutoSelectionType", "Map")),
                    ("reportEndpointType", Enum(T, "ReportEndpointType", "Arena")), ("reasons", Arr(T, "Listings.Category.Reason", rude))));
            Set(rm, "_listings", New(T, "Listings", ("fields", fields), ("categories", cats)));
            // Activated only after every private member is set, so the window's startup sees
            // complete listings.
            go.SetActive(true);
            EngineHost.Step(1);

            // Player report: the name is filled and locked; submit waits for the required description.
            rm.ReportPlayer(bob.Ugid, "Bob");
            // Clicking the Cheating reason's spawned button opens the form with the name input
            // filled from the ReportPlayer call.
            Get<GameObject>(cheat, "buttonInstance").GetComponent<Button>().onClick.Invoke();
            Assert.True(form.activeSelf && nameIn.readOnly);
            Assert.Equal("Bob", nameIn.text);
            // The submit button follows the required description: an empty description keeps it
            // disabled, and any text enables it.
            descIn.text = "";
            Assert.False(submit.interactable);
            descIn.text = "aimbot";
            Assert.True(submit.interactable);
            rm.UE_Submit();
            // N1Wait polls until the server round trip ends on the thank-you page. By then the
            // sending screen must be hidden again.
            Assert.True(N1Wait(() => thanks.activeSelf));
            Assert.False(sending.activeSelf);
            GameServer.ReportRec r;
            lock (srv.State) r = srv.State.Reports.Single();
            Assert.Equal("player", r.Kind);
            // The server stores every field as a string, so Bob's ugid is compared through
            // ToString.
            Assert.Equal(("Cheating", "Bob", "aimbot", bob.Ugid.ToString()), (r.Fields["reason"], r.Fields["name"], r.Fields["comments"], r.Fields["ugid"]));
            Assert.Contains("R" + r.Id, thanksText.text);

            // Bug report: no id, device info in the meta; signed out the server refuses and the window closes.
            rm.Pop(); rm.Show(); rm.UE_Select("bug");
            Get<GameObject>(crash, "buttonInstance").GetComponent<Button>().onClick.Invoke();
            descIn.text = "crashed";
            rm.UE_Submit();
            // Waits on the server's report count; the second report is read by index 1.
            Assert.True(N1Wait(() => { lock (srv.State) return srv.State.Reports.Count == 2; }));
            lock (srv.State) r = srv.State.Reports[1];
            Assert.Equal("bug", r.Kind);
            Assert.Contains("Device Info", r.Fields["meta"]);
            // Bug reports carry no player id field, unlike the player report above.
            Assert.False(r.Fields.ContainsKey("ugid"));
            // Map report: the map's name is filled and locked, the arena endpoint gets its id
            rm.Pop(); rm.ReportMap(77, "Castle");
            Get<GameObject>(rude, "buttonInstance").GetComponent<Button>().onClick.Invoke();
            // Only the map input is locked now; the name input, locked during the player report,
            // is editable again.
            Assert.True(mapIn.readOnly && !nameIn.readOnly && mapIn.text == "Castle");
            descIn.text = "rude words"; rm.UE_Submit();
            Assert.True(N1Wait(() => { lock (srv.State) return srv.State.Reports.Count == 3; }));
            lock (srv.State) r = srv.State.Reports[2];
            // The arena endpoint stores the map id 77 as the string "77", with the map's name in
            // "name".
            Assert.Equal(("arena", "77", "Castle", "Offensive"), (r.Kind, r.Fields["id"], r.Fields["name"], r.Fields["reason"]));
            // With a token the server does not know, the submit is refused; the window closes, the
            // sending screen is hidden, and the count stays at three.
            LoginManager.SetToken("nobody", true);
            rm.UE_Submit();
            Assert.True(N1Wait(() => !rm.IsOpen && !sending.activeSelf));
            lock (srv.State) Assert.Equal(3, srv.State.Reports.Count);
        }

        /// <summary>
        /// Reuses the network tests' polling helper, which returns whether the condition became
        /// true.
        /// </summary>
        static bool N1Wait(Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
    }
}
