/*
 * Exercises the touch-camera tuning panel and the settings manager's reset groups. Panel builds a
 * MobileTweakablesController with its references filled inside EngineHost.Build. It gives every
 * listed slider a range of -90 to 300 and routes the slider's onValueChanged to the matching
 * public On... method through reflection. The first test changes values, saves PlayerPrefs, resets
 * the engine and rebuilds the panel to see the stored values return. The second test sets options
 * across several groups and checks that each reset restores only its own keys.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U4_CameraTweakTests : EngineTest
    {
        /// <summary>
        /// Clears the SettingsManager singleton before the base teardown, so a later test does not
        /// find the instance added here.
        /// </summary>
        public override void Dispose() { SingleMonoBehaviour<SettingsManager>.instance = null; base.Dispose(); }

        // The touch-camera tuning panel as its scene has it: each slider's range and its On... handler.
        static MobileTweakablesController Panel()
        {
            MobileTweakablesController panel = null;
            EngineHost.Build(() =>
            {
                // M2_Tests.Fill wires the panel's slider and label references at depth 0 before
                // the sliders are configured.
                panel = Tests.Meta.M2_Tests.Fill(new GameObject("tweaks", typeof(RectTransform)).AddComponent<MobileTweakablesController>(), 0);
                foreach (var (name, handler) in new[] { ("minPitch", "OnMinPitch"), ("maxPitch", "OnMaxPitch"), ("minZoom", "OnMinZoom"), ("maxZoom", "OnMaxZoom"), ("twistThreshold", "OnTwistThreshold"),
                    ("pinchThreshold", "OnPinchThreshold"), ("rotateScale", "OnRotateScale"), ("pitchScale", "OnPitchScale"), ("zoomScale", "OnZoomScale"), ("scrollScale", "OnScrollScale"),
                    ("verticalDot", "OnVerticalDot"), ("dragDelta", "OnDragDelta"), ("dragTravel", "OnDragTravel"), ("lockStateDelay", "OnLockStateDelay") })
                {
                    // The -90 to 300 range takes every value the test writes. Unity's Slider
                    // clamps anything outside it, so -500 is stored as -90.
                    var s = Get<Slider>(panel, name + "Slider"); s.minValue = -90; s.maxValue = 300;
                    // The handler is looked up by name as a public method. Each listener forwards
                    // the slider's float as the handler's only argument.
                    var m = typeof(MobileTweakablesController).GetMethod(handler); var p = panel;
                    s.onValueChanged.AddListener(v => m.Invoke(p, new object[] { v }));
                }
            });
            return panel;
        }

        /// <summary>
        /// Reads the text of the label whose field name is the slider's name plus "Label".
        /// </summary>
        static string Label(MobileTweakablesController p, string name) => Get<TextMeshProUGUI>(p, name + "Label").text;

        [Fact]
        public void U4_TouchCameraTweaksPersistAcrossRestart()
        {
            var panel = Panel();                                                   // opening shows the defaults
            // Pitch and zoom-scale labels show whole numbers, while the threshold, scroll and drag
            // labels show two decimals.
            Assert.Equal(("-40", "88", "2.00", "0.03", "23", "0.06", "240.00"), (Label(panel, "minPitch"), Label(panel, "maxPitch"), Label(panel, "twistThreshold"), Label(panel, "pinchThreshold"), Label(panel, "zoomScale"), Label(panel, "scrollScale"), Label(panel, "dragDelta")));

            Get<Slider>(panel, "minPitchSlider").value = -20;                      // the player drags two sliders
            Get<Slider>(panel, "rotateScaleSlider").value = 2.5f;
            Get<Slider>(panel, "minPitchSlider").value = -500;                     // past the slider's end: its minimum is stored
            // HorizontalDotThreshold has no slider in the list above, so its handler is called
            // directly.
            panel.OnHorizontalDot(0.8f);                                           // a handler with no slider of its own
            Assert.Equal(("-90", "2.50"), (Label(panel, "minPitch"), Label(panel, "rotateScale")));
            // The min-pitch slider feeds MinRotation: -20 is overwritten by -500, which the slider
            // clamped to -90.
            Assert.Equal((-90f, 2.5f, 0.8f), (MobileCameraTweakables.MinRotation, MobileCameraTweakables.RotateScale, MobileCameraTweakables.HorizontalDotThreshold));
            PlayerPrefs.Save();

            EngineHost.Reset();                                                    // next launch: the stored values come back
            panel = Panel();
            // The rebuilt slider shows the stored -90, while MaxRotation, which was never touched,
            // keeps its default of 88.
            Assert.Equal((-90f, "-90", "2.50", 88f), (Get<Slider>(panel, "minPitchSlider").value, Label(panel, "minPitch"), Label(panel, "rotateScale"), MobileCameraTweakables.MaxRotation));
            Assert.Equal(0.8f, MobileCameraTweakables.HorizontalDotThreshold);
        }

        [Fact]
        public void U4_ResetsClearOnlyTheirGroup()
        {
            SingleMonoBehaviour<SettingsManager>.instance = null;
            var settings = Add<SettingsManager>();
            // Sets each group's options away from their defaults, so a reset is visible only where
            // it applies.
            SettingsManager.showShadows = false; SettingsManager.quality = 1; SettingsManager.isFullscreen = false; SettingsManager.monitor = 2;   // video
            SettingsManager.invertMouseX = SettingsManager.invertMouseY = true; SettingsManager.mouseSensitivity = 7;                                  // controls
            SettingsManager.toggleControlsHUD = SettingsManager.toggleMatchHUD = SettingsManager.toggleNotifications = SettingsManager.toggleEnvLabel = SettingsManager.toggleWalletHUD = false;
            SettingsManager.toggleFirstPerson = SettingsManager.toggleChatHUD = true; SettingsManager.toggleNameplates = false;                       // dev options, two outside the reset
            SettingsManager.isMusicMuted = true;

            settings.ResetVideoSettings();
            // The video reset gives shadows on, High quality, fullscreen and monitor 0, leaving
            // control and audio options as they were.
            Assert.Equal((true, (int)QualitySetting.High, true, 0), (SettingsManager.showShadows, SettingsManager.quality, SettingsManager.isFullscreen, SettingsManager.monitor));
            Assert.True(SettingsManager.invertMouseX && SettingsManager.isMusicMuted);

            settings.ResetControlSettings();
            // The control reset clears both inversions and puts mouse sensitivity back to 3.
            Assert.Equal((false, false, 3f), (SettingsManager.invertMouseX, SettingsManager.invertMouseY, SettingsManager.mouseSensitivity));

            settings.ResetDevOptions();
            Assert.True(SettingsManager.toggleControlsHUD && SettingsManager.toggleMatchHUD && SettingsManager.toggleNotifications && SettingsManager.toggleEnvLabel && SettingsManager.toggleWalletHUD);
            // Unlike the five HUD toggles, which the dev reset turns back on, first person is
            // reset to false.
            Assert.False(SettingsManager.toggleFirstPerson);
            Assert.True(SettingsManager.toggleChatHUD && !SettingsManager.toggleNameplates && SettingsManager.isMusicMuted);   // not dev-option keys
        }
    }
}
