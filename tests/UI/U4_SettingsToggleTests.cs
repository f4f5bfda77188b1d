/*
 * Builds a settings submenu, an audio menu and a pair of movement toggles inside EngineHost.Build,
 * with each control listening to its handler. It then checks that controls and stored settings
 * match in both directions. The modal window and dialog come from U4_Tests.Scene through
 * reflection, so the reset can be confirmed, and the touchpad comes from HUDBase so its
 * sensitivity can be read. It ends by checking that ResetPlayerPrefs waits for acceptance and
 * keeps the device id.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Meta.M2_Tests;

namespace Tests.UI
{
    public class U4_SettingsToggleTests : EngineTest
    {
        [Fact]
        public void U4_SettingsPanelTogglesStoreWhatTheyShow()
        {
            HUDBehaviour<HUDBase>.instance = null; SingleModalContent<DialogBox>.instance = null; SingleWindow<ModalWindow>.instance = null; SingleMonoBehaviour<SettingsManager>.instance = null;
            SingleWindow<LevelUpScreen>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null; WindowManager.stack.Clear(); LoginManager.player = new ServerPlayer { states = new int[0] };
            Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false);
            // The flags value 40 is BindingFlags.Static (8) | BindingFlags.NonPublic (32), which
            // matches U4_Tests' private static Scene.
            T U4<T>() => (T)typeof(U4_Tests).GetMethod("Scene", (System.Reflection.BindingFlags)40).MakeGenericMethod(typeof(T)).Invoke(null, null);
            U4<ModalWindow>().gameObject.SetActive(false); var dlg = U4<DialogBox>();
            // The device id is stored so its survival can be checked after the reset. Music is
            // muted, so the music toggle is expected to start off.
            PlayerPrefs.SetString(LoginManager.uuidPrefs, "device-1"); SettingsManager.isMusicMuted = true;
            var pad = Get<UnityStandardAssets.CrossPlatformInput.TouchPad>(Scene<HUDBase>(), "defaultTouchpad");
            SettingsSubmenu sub = null; AudioMenuController audio = null; Toggle lateral = null, steps = null;
            EngineHost.Build(() => // the scene wires each control to its handler
            {
                // Raising the X-sensitivity slider's maximum to 20 lets it take 1.6 and the stored
                // 3.
                sub = Fill(new GameObject("settings", typeof(RectTransform)).AddComponent<SettingsSubmenu>(), 0); sub.camSenseX.maxValue = 20;
                sub.camSenseX.onValueChanged.AddListener(sub.OnCamX); sub.invertX.onValueChanged.AddListener(sub.OnInvertX);
                audio = Fill(new GameObject().AddComponent<AudioMenuController>(), 0);
                var move = new GameObject().AddComponent<MovementSettings>(); var group = move.gameObject.AddComponent<ToggleGroup>();
                // Both toggles share one ToggleGroup, so switching one on switches the other off
                // and fires both handlers.
                Toggle T(System.Action<bool> h, bool on) { var t = new GameObject("t", typeof(RectTransform)).AddComponent<Toggle>(); t.isOn = on; t.group = group; t.onValueChanged.AddListener(h.Invoke); return t; }
                lateral = T(move.ForwardAndLateralSelected, true); steps = T(move.StepsSelected, false);
            });
            Assert.True(sub.displayColumn.activeSelf && !sub.movementColumn.activeSelf && sub.camSenseX.value == 3 && !audio.components.musicToggle.isOn); // stored values; "on" = not muted
            sub.camSenseX.value = 1.6f; // whole numbers are stored, and shown back
            // 1.6 is stored as the whole number 2, pushed back onto the slider and label, and the
            // touchpad's X sensitivity reads 600.
            Assert.Equal((2, 2f, "2", 600f), (SettingsManager.cameraXSensitivity, sub.camSenseX.value, sub.camSenseXText.text, pad.Xsensitivity));
            sub.invertX.isOn = true;
            steps.isOn = true; // the group turns the other mode off
            Assert.True(SettingsManager.camereaInvertX && !lateral.isOn && SettingsManager.movementMode == Config.MovementMode.steps);
            sub.ResetPlayerPrefs(); // asks first
            Assert.True(SettingsManager.camereaInvertX);
            dlg.ExecuteOnAccept();
            // The reset clears inversion and sets sensitivity back to 3, while the uuid entry
            // still holds "device-1".
            Assert.Equal((false, 3, "device-1"), (SettingsManager.camereaInvertX, SettingsManager.cameraXSensitivity, PlayerPrefs.GetString(LoginManager.uuidPrefs))); // all but the device id
        }
    }
}
