/*
 * Checks that SettingsManager and SoundManager values survive a save and engine reset through the
 * prefs file. It also checks that each reset clears only its own group, and that the options
 * window binds its controls and restores defaults only after confirmation. Fill and Scene supply a
 * scene's serialized wiring: Scene adds the component to an inactive object, fills its empty
 * serialized fields two levels deep, then activates it so Awake sees the references. Another test
 * class reaches Scene through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class U4_Tests : EngineTest
    {
        [Fact]
        public void U4_SettingsPersistAndReset()
        {
            SingleMonoBehaviour<SettingsManager>.instance = null;
            var settings = Add<SettingsManager>();
            Assert.Equal(0.5625f, SettingsManager.soundVolume * SettingsManager.masterVolume); // defaults 0.75 x 0.75
            SettingsManager.masterVolume = 0.5f;
            // The master level checked next is 0.5, which is masterVolume 0.5 times the clamped 1.
            SoundManager.SetVolume(1.4f); // clamped to 1
            Assert.Equal(0.5f, MasterAudio.MasterVolumeLevel, 3);
            SoundManager.ToggleMute(true);
            Assert.True(SoundManager.isMuted && MasterAudio.IsMuted);
            SettingsManager.camereaInvertX = true;
            SettingsManager.useRaceControls = true;
            PlayerPrefs.Save();
            // The prefs file is taken as the first JSON file found under the data root; mute is
            // written there as 1.
            Assert.Contains("\"MuteSound\": 1", File.ReadAllText(Directory.GetFiles(EngineHost.DataRoot, "*.json", SearchOption.AllDirectories)[0]));

            // restart: the settings come back from the prefs file
            EngineHost.Reset();
            SingleMonoBehaviour<SettingsManager>.instance = null;
            // cachedUseRaceControls is a private static. Putting it back to false means the later
            // assert can only pass if Awake read the stored value.
            typeof(SettingsManager).GetField("cachedUseRaceControls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            settings = Add<SettingsManager>(); // Awake re-reads race controls
            Assert.True(SettingsManager.isSoundMuted && SettingsManager.camereaInvertX && SettingsManager.useRaceControls);
            // Sound volume comes back as 1, the clamped value SetVolume stored before the restart.
            Assert.Equal(1f, SettingsManager.soundVolume);
            SoundManager.UpdateVolume();
            // The sound is still muted, so the computed volume is 0.
            Assert.Equal(0f, SoundManager.volume);

            // resets clear only their own group; master volume is not an audio reset key
            settings.ResetAudioSettings();
            settings.ResetCameraSettings();
            SoundManager.UpdateVolume();
            Assert.False(SettingsManager.isSoundMuted || MasterAudio.IsMuted || SettingsManager.camereaInvertX);
            // 0.375 = the restored default sound volume 0.75 × the master volume of 0.5, which the
            // audio reset left in place.
            Assert.Equal(0.375f, SoundManager.volume, 3);
            // Race controls belong to neither reset group, so they stay on.
            Assert.True(SettingsManager.useRaceControls);
        }

        // Wires the serialized references of a prefab: empty objects and components, nested data classes.
        static T Fill<T>(T target, int depth)
        {
            // Only fields declared on the object's own runtime type are visited, public or
            // private; inherited fields are skipped.
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields that already hold a value, and fields that are neither public nor marked
                // SerializeField, are left alone.
                if (f.GetValue(target) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                var t = f.FieldType;
                if (t == typeof(GameObject)) f.SetValue(target, new GameObject(f.Name, typeof(RectTransform)));
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth >= 0)
                {
                    var go = new GameObject(f.Name, typeof(RectTransform));
                    // A RectTransform field gets the new object's own transform, since the object
                    // was created with one; any other concrete component type is added to it.
                    f.SetValue(target, t == typeof(RectTransform) ? go.transform : go.AddComponent(t));
                    // Recursion lowers the depth by one. From Scene's depth 2, components are
                    // created at three levels, and the third level's fields are left unfilled.
                    if (depth > 0) Fill(f.GetValue(target), depth - 1);
                }
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    f.SetValue(target, Fill(Activator.CreateInstance(t, true), depth));
            }
            return target;
        }

        static T Scene<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            // Kept inactive so Unity delays Awake and OnEnable until Fill has wired the fields.
            go.SetActive(false);
            var c = Fill(go.AddComponent<T>(), 2);
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void U4_OptionsWindowBindsAndRestoresDefaults()
        {
            // The window stack and each singleton this test uses are cleared, so the instances
            // created below are the ones the window code finds.
            WindowManager.stack.Clear();
            SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleWindow<OptionsManager>.instance = null;
            SingleModalContent<DialogBox>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null; SingleMonoBehaviour<MusicManager>.instance = null;
            LoginManager.player = new ServerPlayer { states = new int[0] };
            LoginManager.isAdmin = false;
            Add<GameStateManager>();
            Add<LevelUpScreen>().gameObject.SetActive(false);
            Scene<ModalWindow>().gameObject.SetActive(false);
            var dlg = Scene<DialogBox>();
            var music = Scene<MusicManager>();
            SingleMonoBehaviour<WidescreenCanvasManager>.instance = null;
            Scene<WidescreenCanvasManager>();
            HUDBehaviour<HUDBase>.instance = null;
            Scene<HUDBase>();
            SingleWindow<global::UI.Systems.Social.Chat.ChatManager>.instance = null;
            Add<global::UI.Systems.Social.Chat.ChatManager>().gameObject.SetActive(false);
            var options = Scene<OptionsManager>();
            EngineHost.Step(1); // Start binds the controls
            options.Push();
            Assert.True(options.IsOpen);

            // Reaches a named control inside the options window's private _components object by
            // reflection.
            object C(string control) => Get<object>(Get<object>(options, "_components"), control);
            // The sound-effects control keeps its slider in its own nested _components; moving it
            // writes soundVolume.
            Get<Slider>(Get<object>(C("soundEffects"), "_components"), "slider").value = 0.2f;
            ((OptionsBool)C("invertCameraX")).UE_SetTrue();
            Assert.Equal(0.2f, SettingsManager.soundVolume, 3);
            Assert.True(SettingsManager.camereaInvertX);

            options.UE_RestoreDefaults(); // asks first
            // The setting is unchanged until the confirmation dialog is accepted.
            Assert.Equal(0.2f, SettingsManager.soundVolume, 3);
            dlg.ExecuteOnAccept();
            Assert.Equal(0.75f, SettingsManager.soundVolume, 3);
            Assert.False(SettingsManager.camereaInvertX);
            // Restoring defaults also sets the mobile quality setting to 3.
            Assert.Equal((QualitySetting)3, SettingsManager.mobileQualitySettings);
            // The music source plays at 0.5625, the default 0.75 sound volume × the default 0.75
            // master volume.
            Assert.Equal(0.5625f, Get<AudioSource>(music, "source").volume, 3);
            options.Pop();
            Assert.False(options.IsOpen);
        }
    }
}
