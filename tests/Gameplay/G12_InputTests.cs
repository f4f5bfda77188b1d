/*
 * Checks that on-screen touch controls feed the game's input layers. ControllerButton presses must
 * reach Controller with one-frame down and up states, and an open menu must drop them. Joystick
 * and TouchPad drags must set the CrossPlatformInputManager axes, and the pickup button must make
 * the VR right hand grab, place or throw a block. The helpers build ControllerButton and
 * Controller by filling their private nested component, data and event objects through reflection,
 * with each object kept inactive until its fields are set. Tests that set
 * PlayerCharacter.localInstance clear it again at their end.
 */
using System;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Tests.Gameplay
{
    public class G12_Tests : EngineTest
    {
        /// <summary>
        /// Looks up a non-public nested type of owner by name, creates it through its non-public
        /// parameterless constructor and sets the given fields on it. The result is typed as object
        /// because the nested type cannot be named from here.
        /// </summary>
        static object Nested(Type owner, string name, params (string f, object v)[] fields)
        {
            var o = Activator.CreateInstance(owner.GetNestedType(name, BindingFlags.NonPublic), true);
            foreach (var (f, v) in fields) Set(o, f, v);
            return o;
        }

        /// <summary>
        /// Creates the object inactive, so the button's Awake and OnEnable run only after its three
        /// private parts are set.
        /// </summary>
        static ControllerButton Button(ControllerButtonType type)
        {
            var go = new GameObject(type + "Button"); go.SetActive(false);
            var b = go.AddComponent<ControllerButton>();
            var t = typeof(ControllerButton);
            Set(b, "_components", Nested(t, "Components"));
            // The button type set here is the one its presses show up under in Controller, for
            // example Jump for the button the test presses first.
            Set(b, "_data", Nested(t, "Data", ("button", type)));
            Set(b, "_events", Nested(t, "Events"));
            go.SetActive(true);
            return b;
        }

        /// <summary>
        /// A pointer event with no event system and only a screen position set, which is all these
        /// handlers are given.
        /// </summary>
        static PointerEventData At(float x, float y) => new PointerEventData(null) { position = new Vector2(x, y) };

        // The on-screen controller, as the HUD holds it.
        static (CanvasGroup exit, CanvasGroup jump) Pad()
        {
            CanvasGroup G(string n) => Add<CanvasGroup>(n);
            // The dash cooldown is kept inactive until its two images and two events are set.
            var cdGo = new GameObject("dashCooldown"); cdGo.SetActive(false);
            var cd = cdGo.AddComponent<ButtonCooldown>();
            Set(cd, "buttonIcon", Add<Image>()); Set(cd, "spinMeter", Add<Image>());
            Set(cd, "_onCooledDown", new UnityEvent()); Set(cd, "_onCoolingStartDown", new UnityEvent());
            cdGo.SetActive(true);
            var ctl = new GameObject("controller"); ctl.SetActive(false);
            ctl.AddComponent<Controller>();
            var exit = G("exit");
            var jumpGroup = G("jump");
            // The controller's private components get one CanvasGroup per button plus the
            // cooldown. The exit and jump groups are returned so the tests can check their state.
            Set(ctl.GetComponent<Controller>(), "_components", Nested(typeof(Controller), "Components", ("dropButton", G("drop")), ("exitButton", exit),
                ("putAwayButton", G("putAway")), ("dashButton", G("dash")), ("jumpButton", jumpGroup), ("meleeButton", G("melee")), ("dashButtonCooldown", cd)));
            ctl.SetActive(true);
            return (exit, jumpGroup);
        }

        [Fact]
        public void G12_TouchButtonsReachTheVirtualController()
        {
            var gsm = new GameObject("gsm"); gsm.AddComponent<PhotonView>(); gsm.AddComponent<GameStateManager>();
            var me = new GameObject("me"); me.AddComponent<PhotonView>();
            PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>();
            // A positive hp keeps the local player alive, which the button checks below rely on.
            PlayerCharacter.localInstance.hp = 100; // alive
            var (exit, jumpGroup) = Pad();
            var jump = Button(ControllerButtonType.Jump);
            var fire = Button(ControllerButtonType.Fire);
            EngineHost.Step(1);

            jump.OnPointerDown(At(10, 10));
            EngineHost.Step(1);
            // After one frame the press reads as down, and the fire button, never touched, reads
            // as not held.
            Assert.True(Controller.GetButtonDown(ControllerButtonType.Jump));
            Assert.False(Controller.GetButton(ControllerButtonType.Fire));
            Assert.False(exit.gameObject.activeSelf); // on foot: no exit button, jump usable
            Assert.True(jumpGroup.interactable);
            // On the next frame the press is held but no longer down, so down lasts exactly one
            // frame.
            EngineHost.Step(1);
            Assert.True(Controller.GetButton(ControllerButtonType.Jump)); // held
            Assert.False(Controller.GetButtonDown(ControllerButtonType.Jump));
            jump.OnPointerUp(At(10, 10));
            EngineHost.Step(1);
            Assert.True(Controller.GetButtonUp(ControllerButtonType.Jump));
            // A 0.1 s cooldown run for 0.5 s has long ended, and the icon is back at full alpha.
            var cd = UnityEngine.Object.FindObjectOfType<ButtonCooldown>(); cd.StartCooldown(0.1f); EngineHost.RunFor(0.5f);
            Assert.Equal(1f, Get<Image>(cd, "buttonIcon").color.a); // a short cooldown ends with its icon shown

            // No pointer events are involved: the press reads as down on the first frame and up on
            // the next.
            fire.DownOneFrame(); // a press for exactly one frame
            EngineHost.Step(1);
            Assert.True(Controller.GetButtonDown(ControllerButtonType.Fire));
            EngineHost.Step(1);
            Assert.True(Controller.GetButtonUp(ControllerButtonType.Fire));

            // a quick small tap on the touch pad jumps; a long press does not
            var pad = Add<TouchPad>();
            pad.controlType = TouchPad.ControlType.Input;
            Set(pad, "tapToJumpButton", jump);
            pad.OnPointerDown(At(300, 300));
            // The finger moves only (3,1) pixels and lifts at once, which counts as a tap and
            // presses jump.
            pad.OnPointerUp(At(303, 301));
            EngineHost.Step(1);
            Assert.True(Controller.GetButtonDown(ControllerButtonType.Jump));
            // The same spot held for 0.5 s is too long for a tap, so after release jump is not
            // held.
            pad.OnPointerDown(At(300, 300));
            EngineHost.RunFor(0.5f);
            pad.OnPointerUp(At(300, 300));
            EngineHost.Step(2);
            Assert.False(Controller.GetButton(ControllerButtonType.Jump));

            // Presses made while menuOn is set never reach the controller.
            SingleMonoBehaviour<GameStateManager>.instance.menuOn = true; // an open menu drops presses
            jump.OnPointerDown(At(10, 10));
            EngineHost.Step(1);
            Assert.False(Controller.GetButton(ControllerButtonType.Jump));
            PlayerCharacter.localInstance = null;
        }

        [Fact]
        public void G12_JoystickDragsSetVirtualAxes()
        {
            // Clears the local player and sets a non-building state, so earlier tests do not
            // affect the axes.
            PlayerCharacter.localInstance = null; GameStateManager.gameState = GameState.earlyMenus; // not building
            var stick = Add<Joystick>();
            EngineHost.Step(1);

            stick.OnPointerDown(At(100, 100));
            // A 50 pixel drag to the right reads as 0.5, so in this setup the full range is 100
            // pixels.
            stick.OnDrag(At(150, 100));
            Assert.Equal(0.5f, CrossPlatformInputManager.GetAxis("Horizontal"), 3);
            Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Vertical"), 3);
            // A 200 pixel upward drag is clamped to 1, and horizontal drops to 0 because the
            // offset is straight up.
            stick.OnDrag(At(100, 300)); // clamped to the movement range
            Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Horizontal"), 3);
            Assert.Equal(1f, CrossPlatformInputManager.GetAxis("Vertical"), 3);
            // A (4,3) offset is 5 pixels long: horizontal is exactly 0 and vertical only a tiny
            // positive value.
            stick.OnDrag(At(104, 103)); // inside the dead zone: only a tiny upward value
            Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Horizontal"));
            Assert.InRange(CrossPlatformInputManager.GetAxis("Vertical"), 0.0001f, 0.01f);
            stick.OnPointerUp(At(104, 103));
            // Releasing the stick puts the axis back to 0.
            Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Vertical"));

            // a touch pad used as a stick accumulates drags; a reversal starts again
            var pad = Add<TouchPad>();
            pad.controlType = TouchPad.ControlType.Input;
            pad.Xsensitivity = pad.Ysensitivity = Screen.width; // one unit per pixel
            pad.OnPointerDown(At(0, 0));
            // The two drag deltas add up to (60,20), which reads as 0.6 horizontal and 0.2
            // vertical.
            pad.OnDrag(new PointerEventData(null) { position = new Vector2(30, 0), delta = new Vector2(30, 0) });
            pad.OnDrag(new PointerEventData(null) { position = new Vector2(60, 20), delta = new Vector2(30, 20) });
            Assert.Equal(0.6f, CrossPlatformInputManager.GetAxis("Horizontal"), 3);
            Assert.Equal(0.2f, CrossPlatformInputManager.GetAxis("Vertical"), 3);
            // A leftward delta reverses the horizontal direction, so the sum starts again from -10
            // and reads -0.1 instead of 0.5.
            pad.OnDrag(new PointerEventData(null) { position = new Vector2(50, 20), delta = new Vector2(-10, 0) });
            Assert.Equal(-0.1f, CrossPlatformInputManager.GetAxis("Horizontal"), 3);
            // This drag's pointerId differs from the finger that went down, so its large delta
            // changes nothing.
            pad.OnDrag(new PointerEventData(null) { pointerId = 3, delta = new Vector2(500, 0) }); // another finger is ignored
            Assert.Equal(-0.1f, CrossPlatformInputManager.GetAxis("Horizontal"), 3);
            pad.OnPointerUp(At(50, 20));
            Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Horizontal"));
        }

        [Fact]
        public void G12_LinearJoystickInsideTheDeadZoneStaysNearZero()
        {
            PlayerCharacter.localInstance = null; GameStateManager.gameState = GameState.earlyMenus; // not building
            // In linear mode the stick's distance past the dead zone no longer scales the axis.
            var stick = Add<Joystick>(); stick.linearMovement = true;
            EngineHost.Step(1);

            stick.OnPointerDown(At(100, 100));
            stick.OnDrag(At(104, 103)); // a resting finger: only the tiny upward value, not a full push
            Assert.InRange(CrossPlatformInputManager.GetAxis("Vertical"), 0.0001f, 0.01f);
            // A 30 pixel push reads as the full value 1, where the non-linear stick gave 0.5 for a
            // 50 pixel drag.
            stick.OnDrag(At(100, 130)); // past the dead zone: full length whatever the distance
            Assert.Equal(1f, CrossPlatformInputManager.GetAxis("Vertical"), 3);
            stick.OnPointerUp(At(100, 130));
        }

        [Fact]
        public void G12_HandGrabsCarriesAndThrowsABlock()
        {
            // The AI test's JoinRoom provides the rig, hand and local player used here.
            Tests.AI.A3_AgentTests.JoinRoom(); // the VR rig with its right hand, the camera, the local player
            var pc = PlayerCharacter.localInstance;
            var hand = NewtonVR.NVRPlayer.Instance.RightHand;
            // A kinematic body keeps physics from moving the player, and the hp and lives keep it
            // in play.
            pc.tr = pc.transform; pc.rb = pc.gameObject.AddComponent<Rigidbody>(); pc.rb.isKinematic = true; pc.hp = 100; pc.livesLeft = 3;
            SingleMonoBehaviour<CameraManager>.instance = null; Add<CameraManager>();
            GameStateManager.gameState = GameState.destruction;
            ScoreManager.gameMode = GameMode.destruction;
            var m = ScriptableObject.CreateInstance<VoxelMetadata>(); m.voxelType = VoxelType.blockRed; m.dynamics = u.VoxelDynamics.mixed; m.durability = 10;
            // Clears the red block's registry slot first so this metadata is the one registered.
            VoxelMetadata.all[(int)VoxelType.blockRed] = null; m.RegisterSelf();
            var go = new GameObject("blockRed(Clone)", typeof(BoxCollider), typeof(MeshRenderer));
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            var block = go.AddComponent<VoxelData>(); block.voxelType = VoxelType.blockRed;
            // The block sits at the hand position, where the pickup press looks for something to
            // grab.
            go.transform.position = pc.handPosition;
            Pad();
            var pickup = Button(ControllerButtonType.Pickup);
            EngineHost.Step(2);
            Assert.False(hand.isHoldingAnything);

            pickup.OnPointerDown(At(5, 5));
            EngineHost.Step(2);
            Assert.True(hand.IsHolding(go));
            // The block was created without a Rigidbody, so the one found here was added by the
            // grab.
            var rb = go.GetComponent<Rigidbody>(); // grabbing frees the block
            Assert.Equal(2f, rb.mass); // carried light
            // Releases the grabbing press, then presses and releases once more. Each step is
            // followed by two frames.
            void Release() { pickup.OnPointerUp(At(5, 5)); EngineHost.Step(2); pickup.OnPointerDown(At(5, 5)); EngineHost.Step(2); pickup.OnPointerUp(At(5, 5)); EngineHost.Step(2); }
            Release(); // the grabbing press does not throw; the next press aims and its release lets go
            Assert.False(hand.isHoldingAnything); // let go near the aim point: snapped onto the grid
            Assert.Equal(Vector3.zero, rb.velocity);
            // Both x and z leave a remainder of 1 when divided by 2, so the block was snapped to
            // odd grid coordinates.
            Assert.Equal(1f, Mathf.Abs(go.transform.position.x % 2));
            Assert.Equal(1f, Mathf.Abs(go.transform.position.z % 2));
            Assert.NotEqual(2f, rb.mass); // its own mass back

            // Moving the player 20 units along x puts the release far from the aim point, so the
            // block is thrown instead of placed.
            pc.transform.position = pc.rb.position = new Vector3(20, 0, 0); // far from the aim point
            go.transform.position = pc.handPosition;
            pickup.OnPointerDown(At(5, 5));
            EngineHost.Step(2);
            Assert.True(hand.IsHolding(go));
            Release();
            Assert.False(hand.isHoldingAnything); // thrown ahead
            // The throw sends the block along z at more than 15 units per second.
            Assert.True(rb.velocity.z > 15f);
            go.transform.position = pc.handPosition;
            pickup.OnPointerDown(At(5, 5));
            EngineHost.Step(2);
            // Grabbing again right after a throw is refused.
            Assert.False(hand.isHoldingAnything); // no regrab for half a second
            pickup.OnPointerUp(At(5, 5));
            EngineHost.Step(2);
            // Half a second later the same grab succeeds.
            EngineHost.RunFor(0.5f);
            go.transform.position = pc.handPosition;
            pickup.OnPointerDown(At(5, 5));
            EngineHost.Step(2);
            Assert.True(hand.IsHolding(go));
            PlayerCharacter.localInstance = null;
        }
    }
}
