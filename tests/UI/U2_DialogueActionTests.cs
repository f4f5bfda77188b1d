/*
 * Drives an NPC dialogue from a tutorial trigger to a queued action, using real NPCManager,
 * NPCDialogueView and HUDDirector objects. The static singleton slots are cleared first. Scene
 * objects and their private data fields are then wired by reflection, so that SpeakWith finds one
 * of each. SpeakWith picks the 'hint' sequence, and the test checks the trigger, the ignored tap,
 * the action button label and the final queued action. That action opens the locked notice because
 * no quest has started. A last check runs the sequence builder on a malformed sequence.
 */
using System;
using UnityEngine;
using Xunit;
using static Tests.Meta.M2_Tests;

namespace Tests.UI
{
    public class U2_DialogueActionTests : EngineTest
    {
        [Fact]
        public void U2_DialogueTriggersAndQueuedActionsRunById()
        {
            foreach (var t in new[] { typeof(NPCManager), typeof(HUDDirector), typeof(NPCBackgroundFader), typeof(HUDTutorial), typeof(CameraManager), typeof(GameStateManager) })
                typeof(SingleMonoBehaviour<>).MakeGenericType(t).GetField("instance").SetValue(null, null);
            SingleWindow<NPCDialogueView>.instance = null; SingleWindow<PlayTerminalLocked>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleWindow<ModalWindow>.instance = null;
            HUDBehaviour<NavigationPanel>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null; WindowManager.stack.Clear();
            // An empty states array and a null quests response describe a player with no quest,
            // and the queued quests action later shows PlayTerminalLocked for that player.
            LoginManager.player = new ServerPlayer { states = new int[0] }; ProgressionDataManager.getPlayerQuestsResponse = null; // no quest started
            Add<GameStateManager>(); Add<NUXManager>(); Add<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false); Add<Camera>().gameObject.AddComponent<CameraManager>();
            var hint = new GameObject("questsHint");
            Scene<HUDDirector>(d =>
            {
                // The slide array's type comes from the private slidesByEnum field by reflection.
                // One element is created through its non-public constructor and maps
                // HUDDirectorSlide.Quests to the hint object. It is then stored back, so the
                // 'tutorial_indicate_quests' trigger activates hint.
                var a = (Array)Activator.CreateInstance(typeof(HUDDirector).GetField("slidesByEnum", (System.Reflection.BindingFlags)36).FieldType, 1);
                var s = Activator.CreateInstance(a.GetType().GetElementType(), true);
                Set(s, "slideType", HUDDirectorSlide.Quests); Set(s, "slideContainer", hint); a.SetValue(s, 0); Set(d, "slidesByEnum", a);
            });
            Scene<NPCBackgroundFader>(); Scene<HUDTutorial>(); Scene<NavigationPanel>();
            var locked = Scene<PlayTerminalLocked>(); locked.gameObject.SetActive(false);
            var style = ScriptableObject.CreateInstance<NPCDialogeStyleData>();
            style.style = new[] { new NPCDialogeStyleData.Style { nPCCharacter = NPCCharacter.Axel } };
            style.actionNames = new[] { new NPCDialogeStyleData.ActionName { id = "ui_open_quests", label = "Quests" } };
            // Sequence 'hint' has slide 'a' (order 1, with a trigger) and slide 'b' (order 2, with
            // an action and an unknown trigger). The English content gives them the texts 'Look'
            // and 'Open'.
            var npc = Newtonsoft.Json.JsonConvert.DeserializeObject<GetNpcDefinitionsResponse.NPC>(@"{id:2,meta:{indicators:[],sequences:[{id:'hint',slides:[{order:1,slide:'a',trigger:'tutorial_indicate_quests'},
                {order:2,slide:'b',action:'ui_open_quests',trigger:'no_such_id'}]}]},content:{en:{slides:[{id:'a',text:'Look'},{id:'b',text:'Open'}]}}}");
            var npcs = Scene<NPCManager>(m => { var d = Get<object>(m, "_data"); Set(d, "nPCDialogeStyleData", style); Set(d, "getNpcDefinitionsResponse", new GetNpcDefinitionsResponse { npcs = new[] { npc } }); });
            // A 0.2 s linear camera animation fits well within the 1 s RunFor below.
            var view = Scene<NPCDialogueView>(v => { var d = Get<object>(v, "_data"); Set(d, "cameraAnimationDuration", 0.2f); Set(d, "cameraAnimationSpeedOverDuration", AnimationCurve.Linear(0, 0, 1, 1)); });
            view.gameObject.SetActive(false);
            var vgo = new GameObject(); vgo.SetActive(false); // unregistered: indicators are U2_Tests' part
            var axel = vgo.AddComponent<NPCVoxel>(); axel.nPCCharacter = NPCCharacter.Axel;
            // L reads the text of a named label held in the view's private _components object.
            string L(string f) => Get<TMPro.TextMeshProUGUI>(Get<object>(view, "_components"), f).text;

            npcs.SpeakWith(axel, "hint"); // where the tutorial's auto-speak ends
            Assert.True(hint.activeSelf); // the trigger points at the quests button
            EngineHost.RunFor(1f);
            view.UE_Advance(); // taps are ignored on a trigger slide
            Assert.Equal("Look", L("dialogueLabel"));
            view.UE_InvokeAction(); // exit: nothing queued
            Assert.Equal(("Open", "Quests", false), (L("dialogueLabel"), L("actionButtonLabel"), hint.activeSelf)); // unknown trigger ignored
            view.UE_InvokeAction(); // the action button: closes, then runs the queued action
            Assert.True(!view.IsOpen && locked.IsOpen); // no quest started: the locked notice
            Assert.Equal("To Unlock Quests", Get<TMPro.TextMeshProUGUI>(Get<object>(locked, "_components"), "taskHeaderText").text);
            var bad = Newtonsoft.Json.JsonConvert.DeserializeObject<DialogueMeta.Sequence>("{id:'x',slides:[{order:1,slide:'a'},{order:4,slide:'b'},{order:2,slide:'zz'}]}");
            // With three slides listed, order 4 has no place and 'zz' has no text in the content,
            // so the result is just ["Look"].
            Assert.Equal(new[] { "Look" }, Array.ConvertAll(DialogueSequence.GetSimpleSequence(bad, npc.meta, npc.content).slides, s => s.text)); // an order past the count, an unknown slide: left out
        }
    }
}
