using System;
using System.Reflection;
using DarkTonic.MasterAudio;
using EvviNex;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests.EvviNexLib
{
    public class E5_Tests : EngineTest
    {
        static T Ui<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent) go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        [Fact]
        public void E5_UIKitShowsClicksAndPlaysSounds()
        {
            // UGenCanvasGroup: hiding through the base behaviour's CanvasGroup disables child graphics
            UGenCanvasGroup group = null; Image img = null;
            EngineHost.Build(() => { group = Ui<UGenCanvasGroup>("panel"); img = Ui<Image>("icon", group.transform); });
            EngineHost.Step(1);
            Assert.True(group.IsVisible && img.enabled);
            group.SetAlpha(0f);
            Assert.False(group.IsVisible || img.enabled);
            group.SetAlpha(1f);
            Assert.True(img.enabled && group.IsVisible);
            group.IsVisible = false;
            Assert.Equal(0f, group.CanvasGroup.alpha);

            // BellaRenUIEventClick: fires its UEvent after the delay, repeated clicks restart it
            int fired = 0, alt = 0;
            var click = Ui<BellaRenUIEventClick>("click");
            Set(click, "eventFiredDelay", 0.2f);
            var ev = new UEvent(); ev.AddListener(() => fired++); click.UIEvent = ev;
            click.alternateOnEventFired = new UEvent(); click.alternateOnEventFired.AddListener(() => alt++);
            click.OnPointerClick(null);
            EngineHost.RunFor(0.1f);
            click.OnPointerClick(null);
            EngineHost.RunFor(0.15f);
            Assert.Equal(0, fired);
            EngineHost.RunFor(0.1f);
            Assert.Equal(1, fired);
            click.OverrideStandardEventBehavior = true;
            click.OnPointerClick(null);
            Assert.Equal((1, 1), (fired, alt));

            // UGenButton: click plays the current state's sound and disables the button
            UGenButton button = null;
            EngineHost.Build(() =>
            {
                button = Ui<UGenButton>("buy");
                Set(button, "currentButtonState", new UGenButtonStateData { UsesSound = true, SoundData = new UGenSoundData { ClickSound = ButtonSound.Sound.buyCredits } });
                Set(button, "buttonClickedData", new UGenButtonClickedData { DisableButtonOnClicked = true });
            });
            EngineHost.Step(1);
            button.ClickEvent.OnPointerClick(null);
            EngineHost.Step(1);
            Assert.Equal("buyCredits", MasterAudio.Played[^1].GroupName);
            Assert.False(button.CanvasGroup.interactable);
            button.gameObject.SetActive(false); button.gameObject.SetActive(true);
            Assert.True(button.CanvasGroup.interactable);
            var bs = button.gameObject.AddComponent<ButtonSound>();
            bs.customSound = "chime";
            bs.OnPointerClick(null);
            Assert.Equal("chime", MasterAudio.Played[^1].GroupName);
        }

        [Fact]
        public void E5_StimuliPlaysByIdAndChains()
        {
            var grow = ScriptableObject.CreateInstance<StimuliData>();
            grow.duration = 0.5f; grow.useScale = true; grow.scale = AnimationCurve.Linear(0, 1, 1, 2);
            var fade = ScriptableObject.CreateInstance<StimuliData>();
            fade.duration = 0.5f; fade.useAlpha = true; fade.alpha = AnimationCurve.Linear(0, 1, 1, 0);
            var t = typeof(Stimuli).GetNestedType("StimuliAnimation", BindingFlags.NonPublic);
            var anims = Array.CreateInstance(t, 2);
            object Anim(string id, StimuliData d, string next)
            {
                var a = Activator.CreateInstance(t, true);
                Set(a, "id", id); Set(a, "stimuliData", d); Set(a, "nextAnimationId", next);
                Set(a, "onPlay", new UnityEvent()); Set(a, "onComplete", new UnityEvent()); Set(a, "onLoopEnd", new UnityEvent());
                return a;
            }
            anims.SetValue(Anim("grow", grow, "fade"), 0);
            anims.SetValue(Anim("fade", fade, ""), 1);
            Stimuli s = null; CanvasGroup cg = null;
            EngineHost.Build(() => { s = Ui<Stimuli>("star"); cg = s.gameObject.AddComponent<CanvasGroup>(); Set(s, "_stimuliAnimations", anims); });
            EngineHost.Step(1);
            s.UE_Play("unknown"); // no such id: nothing plays
            Assert.Equal(Vector3.one, s.transform.localScale);
            s.UE_Play("grow");
            EngineHost.RunFor(0.25f);
            Assert.InRange(s.transform.localScale.x, 1.3f, 1.7f);
            EngineHost.RunFor(0.3f); // grow completes, fade is chained
            Assert.Equal(2f, s.transform.localScale.x, 3);
            EngineHost.RunFor(0.2f);
            Assert.InRange(cg.alpha, 0.3f, 0.9f);
            s.UE_Pause("fade");
            var paused = cg.alpha;
            EngineHost.RunFor(0.2f);
            Assert.Equal(paused, cg.alpha);
            s.UE_RevertToStartingDynamics();
            Assert.Equal((1f, 1f), (s.transform.localScale.x, cg.alpha));

            // Animatable: start delay shows its colour, then the gradient plays and loops
            var img = s.gameObject.AddComponent<Image>();
            var ga = s.gameObject.AddComponent<global::UI.Generic.Animatable.GraphicAnimatable>();
            var grad = new Gradient(); grad.SetKeys(new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            Set(ga, "_graphic", img);
            Set(ga, "_animations", new[] { new global::UI.Generic.Animatable.GraphicAnimatable.Animation { id = "pulse", startDelay = 0.5f, duration = 1f, loop = true, useColor = true, colorOverDuration = grad, startDelayColor = Color.red } });
            ga.Play("pulse");
            Assert.Equal(Color.red, img.color);
            EngineHost.RunFor(1.75f); // 0.25 s into the second loop
            Assert.InRange(img.color.r, 0.2f, 0.3f);

            // ParallaxScreen: a layer moves out along its angle over a leg, then back
            var bg = Ui<RectTransform>("bg");
            var lt = typeof(ParallaxScreen).GetNestedType("Layer", BindingFlags.NonPublic);
            var layer = Activator.CreateInstance(lt, true);
            Set(layer, "rectTransform", bg); Set(layer, "movementScaleOverDistance", AnimationCurve.Constant(0, 1, 1));
            Set(layer, "distance", 100f); Set(layer, "movementAngleToDirectionShift", 1f);
            var layers = Array.CreateInstance(lt, 1); layers.SetValue(layer, 0);
            ParallaxScreen px = null;
            EngineHost.Build(() => { px = Ui<ParallaxScreen>("px"); Set(px, "_changeDirectionTimeRange", new Vector2(1, 1)); Set(px, "_layers", layers); });
            EngineHost.RunFor(0.5f);
            Assert.InRange(bg.anchoredPosition.x, 45f, 55f);
            EngineHost.RunFor(0.75f);
            Assert.InRange(bg.anchoredPosition.x, 70f, 80f);
        }
    }
}
