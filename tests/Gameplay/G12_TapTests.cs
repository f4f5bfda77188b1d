using Lean.Touch;
using UnityEngine;
using UnityEngine.Events;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Tests.Gameplay
{
    public class G12_TapTests : EngineTest
    {
        public override void Dispose() { PlayerCharacter.localInstance = null; base.Dispose(); }

        static UnityEvent Counter(System.Action a) { var e = new UnityEvent(); e.AddListener(() => a()); return e; }

        // HUD touch helpers: the jump button shows its jetpack face while a jetpack wearer is airborne, a shared button
        // sends one input unarmed and another armed (released where it was pressed), a double tap needs two taps within
        // half a second, and a multi-tap area answers its tap count over itself only.
        [Fact]
        public void G12_JumpFaceSharedButtonDoubleAndMultiTap()
        {
            var me = new GameObject("me"); me.SetActive(false);
            var pc = PlayerCharacter.localInstance = me.AddComponent<PlayerCharacter>();
            var jb = Add<JumpButton>();
            jb.jumpButton = new GameObject("jump").AddComponent<CanvasGroup>(); jb.jetpackButton = new GameObject("jetpack").AddComponent<CanvasGroup>();
            int switched = 0, doubles = 0, taps = 0; Set(jb, "_onSetAction", Counter(() => switched++));
            EngineHost.Step(2);
            Assert.Equal((1f, 0f, 1), (jb.jumpButton.alpha, jb.jetpackButton.alpha, switched)); // on the ground: jump
            pc.hasJetpack = true; Set(pc, "flightState", System.Enum.ToObject(Get<object>(pc, "flightState").GetType(), -1)); // falling
            EngineHost.Step(2);
            Assert.Equal((0f, 1f, 2), (jb.jumpButton.alpha, jb.jetpackButton.alpha, switched));

            var shared = Add<ConditionalInputSelector>(); shared.inputOne = "Melee"; shared.inputTwo = "Fire";
            shared.SetDownState(); // unarmed: a punch
            Assert.True(CrossPlatformInputManager.GetButton("Melee"));
            pc.weaponId = WeaponFamily.bazooka; // armed while holding: the release still ends the punch
            shared.SetUpState();
            Assert.False(CrossPlatformInputManager.GetButton("Melee"));
            shared.SetDownState();
            Assert.True(CrossPlatformInputManager.GetButton("Fire") && !CrossPlatformInputManager.GetButton("Melee"));
            shared.SetUpState();

            var dt = Add<DoubleTap>(); Set(dt, "onDoubleClick", Counter(() => doubles++));
            dt.OnPointerClick(null); EngineHost.RunFor(0.7f); dt.OnPointerClick(null); // too slow
            EngineHost.RunFor(0.7f);
            dt.OnPointerClick(null); EngineHost.RunFor(0.2f); dt.OnPointerClick(null); dt.OnPointerClick(null); // quick: once
            Assert.Equal(1, doubles);

            var area = new GameObject("area", typeof(RectTransform)); area.transform.position = new Vector2(100, 100); ((RectTransform)area.transform).sizeDelta = new Vector2(100, 100);
            var multi = area.AddComponent<TouchMultiTap>(); multi.RequiredTapCount = 2; multi.OnFingerTapUp = new TouchMultiTap.LeanFingerEvent();
            multi.OnFingerTapUp.AddListener(_ => taps++);
            void Tap(float at) { LeanTouch.FingerDown(0, new Vector2(at, at)); EngineHost.Step(1); LeanTouch.FingerUp(0); EngineHost.Step(1); }
            Tap(100); Assert.Equal(0, taps); // one tap is not enough
            Tap(100); Assert.Equal(1, taps); // the second, quickly, on the area
            EngineHost.RunFor(0.5f); Tap(400); Tap(400); // off the area
            Assert.Equal(1, taps);
        }
    }
}
