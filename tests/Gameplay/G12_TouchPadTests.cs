/*
 * Drives the HUD's onscreen joystick through a new player's movement lesson and checks how touches
 * show, move and hide the stick and feed the input axes. The test builds a tutorial manager with a
 * two-step sequence and a HUD whose stick has a ring and a nub. It then steps the engine once so
 * the HUD wakes. Pointer down, drag and up events go straight to the stick, and each assertion
 * reads the static visibility flag, the canvas groups' alpha and positions, and the Horizontal and
 * Vertical axes. Dispose resets the static player, tutorial, HUD and visibility state, because
 * statics outlive each test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Tests.Gameplay
{
    public class G12_TouchPadTests : EngineTest
    {
        public override void Dispose() { LoginManager.player = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null; HUDBehaviour<HUDBase>.instance = null; OnscreenJoystick.JoystickIsVisible = false; base.Dispose(); }

        /// <summary>
        /// The event is built with a null event system and carries only a screen position, so the
        /// stick's handlers are driven by position alone.
        /// </summary>
        static PointerEventData At(float x, float y) => new PointerEventData(null) { position = new Vector2(x, y) };

        [Fact]
        public void G12_OnscreenJoystickShowsForTheMovementLesson()
        {
            PlayerCharacter.localInstance = null; GameStateManager.gameState = GameState.earlyMenus; OnscreenJoystick.JoystickIsVisible = false;
            LoginManager.player = new ServerPlayer { states = new int[0] }; ProgressionDataManager.playerForceFactorResponse = null;   // a new player, level 1
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; HUDBehaviour<HUDBase>.instance = null;
            var nux = Add<NUXManager>();                                           // the tutorial: move first, then test-drive a gizmo
            Set(nux, "nUXSequence", new List<NUXTarget> { NUXTarget.MovementAssociation, NUXTarget.GizmoTestDriveAssociation });
            Set(nux, "startingTarget", NUXTarget.MovementAssociation);
            var ag = new GameObject("testDrivePrompt"); ag.SetActive(false); var anim = ag.AddComponent<MaterialAnimator>();
            // The animator's private data field gets a fresh instance of its own field type, made
            // through a constructor that may be non-public. This happens while the object is
            // inactive, so the animator only wakes once its data is present.
            Set(anim, "_data", Activator.CreateInstance(typeof(MaterialAnimator).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true)); ag.SetActive(true);
            Set(nux, "_testDriveMaterialAnimator", anim);
            OnscreenJoystick stick = null; CanvasGroup group = null, nub = null;
            var hud = Tests.Meta.M2_Tests.Scene<HUDBase>(h =>                      // the HUD's stick: a ring and a nub on an overlay canvas
            {
                stick = new GameObject("stick", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<OnscreenJoystick>(); stick.transform.SetParent(h.transform, false);
                // The ring and nub are separate canvas groups under the stick, so their alpha and
                // position can be checked apart from the stick's own group.
                group = stick.joystickGroup = new GameObject("ring", typeof(RectTransform)).AddComponent<CanvasGroup>(); nub = stick.joystickNub = new GameObject("nub", typeof(RectTransform)).AddComponent<CanvasGroup>();
                group.transform.SetParent(stick.transform, false); nub.transform.SetParent(stick.transform, false);
                // On a screen-space overlay canvas, world positions of UI elements are screen
                // pixels, which is why later asserts compare transforms with raw pointer
                // coordinates.
                var canvas = new GameObject("canvas").AddComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; Set(stick, "referenceCanvas", canvas);
                Set(h, "defaultJoystick", stick);
            });
            // One engine step lets the HUD and stick run their start-up before the first
            // visibility check.
            EngineHost.Step(1);
            Assert.True(OnscreenJoystick.JoystickIsVisible && group.alpha == 1);  // shown until the player first touches it

            nux.Enter();
            Assert.Equal(NUXTarget.MovementAssociation, nux.target);
            stick.OnPointerDown(At(200, 120));                                     // the lesson is done on the first touch: the ring hides
            Assert.Equal(NUXTarget.GizmoTestDriveAssociation, nux.target);
            Assert.False(OnscreenJoystick.JoystickIsVisible);
            Assert.Equal(new Vector3(200, 120, 0), group.transform.position);      // the ring jumped to the finger

            // The finger moves 10 px from where it touched down, which is below the distance that
            // reveals the stick.
            stick.OnDrag(At(210, 120));                                            // a small wiggle leaves it hidden
            Assert.False(OnscreenJoystick.JoystickIsVisible);
            // Here the finger is 50 px right of the touch point.
            stick.OnDrag(At(250, 120));                                            // a real swipe shows it, the nub follows
            Assert.True(OnscreenJoystick.JoystickIsVisible && group.alpha == 1 && nub.alpha == 1);
            // A 50 px offset gives a Horizontal value of 0.5; the 60 px drag further down gives a
            // Vertical value of 0.6. Both fit a full deflection at 100 px.
            Assert.Equal(0.5f, CrossPlatformInputManager.GetAxis("Horizontal"), 3);
            Assert.Equal(new Vector3(250, 120, 0), nub.transform.position);
            stick.OnPointerUp(At(250, 120));                                       // released: hidden again, axes back to rest
            Assert.False(OnscreenJoystick.JoystickIsVisible || group.alpha > 0 || nub.alpha > 0);
            Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Horizontal"));

            SettingsManager.showJoystick = false;                                  // the player turned the stick graphics off
            // The drag is 60 px straight up, past the 50 px that revealed the stick earlier, yet
            // the stick stays hidden while the setting is off.
            stick.OnPointerDown(At(100, 100)); stick.OnDrag(At(100, 160));
            Assert.False(OnscreenJoystick.JoystickIsVisible);
            Assert.Equal(0.6f, CrossPlatformInputManager.GetAxis("Vertical"), 3); // it still steers
            stick.OnPointerUp(At(100, 160));
            // Hiding through the HUD zeroes the stick's own canvas group, which is a separate
            // group from the ring and nub read above.
            hud.SetStickHide(true);
            Assert.Equal(0f, stick.GetComponent<CanvasGroup>().alpha);
        }
    }
}
