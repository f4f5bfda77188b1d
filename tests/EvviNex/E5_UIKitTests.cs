/*
 * Exercises the EvviNex UI components under the engine host's simulated frames and clock, writing
 * their private serialized fields through Set and building private nested types with reflection
 * and Activator. Ui<T> gives each component a GameObject with a RectTransform, optionally
 * parented, so layout code sees a UI rect. Checks come right after a call, after Step for
 * frame-driven work, or after RunFor for timed animations, so each expected value is a point on a
 * curve or timer traced from the durations set up just before it.
 */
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
        /// <summary>
        /// Adding RectTransform to a fresh GameObject replaces its plain Transform; the test on
        /// parent is Unity's object truth check, so null leaves the object at the scene root.
        /// </summary>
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
            // The image is a child of the panel so that the group's visibility reaches it.
            EngineHost.Build(() => { group = Ui<UGenCanvasGroup>("panel"); img = Ui<Image>("icon", group.transform); });
            EngineHost.Step(1);
            Assert.True(group.IsVisible && img.enabled);
            // Alpha 0 counts as hidden and disables the child Image; alpha 1 turns both back on,
            // and the reverse path, setting IsVisible, writes the alpha.
            group.SetAlpha(0f);
            Assert.False(group.IsVisible || img.enabled);
            group.SetAlpha(1f);
            Assert.True(img.enabled && group.IsVisible);
            group.IsVisible = false;
            Assert.Equal(0f, group.CanvasGroup.alpha);

            // BellaRenUIEventClick: fires its UEvent after the delay, repeated clicks restart it
            int fired = 0, alt = 0;
            var click = Ui<BellaRenUIEventClick>("click");
            // With a 0.2 s delay the first click would fire at 0.2 s, but the second click at 0.1
            // s restarts the wait to end at 0.3 s: nothing by 0.25 s, once by 0.35 s.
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
            // With the override on, a click runs alternateOnEventFired at once, without waiting
            // and without the main UEvent, so the counts move to (1, 1) in the same frame.
            click.OverrideStandardEventBehavior = true;
            click.OnPointerClick(null);
            Assert.Equal((1, 1), (fired, alt));

            // UGenButton: click plays the current state's sound and disables the button
            UGenButton button = null;
            EngineHost.Build(() =>
            {
                button = Ui<UGenButton>("buy");
                // The sound comes from the current state's data, and the disable flag from the
                // clicked data.
                Set(button, "currentButtonState", new UGenButtonStateData { UsesSound = true, SoundData = new UGenSoundData { ClickSound = ButtonSound.Sound.buyCredits } });
                Set(button, "buttonClickedData", new UGenButtonClickedData { DisableButtonOnClicked = true });
            });
            EngineHost.Step(1);
            button.ClickEvent.OnPointerClick(null);
            EngineHost.Step(1);
            // The played group is named after the ButtonSound.Sound member, checked one frame
            // after the click.
            Assert.Equal("buyCredits", MasterAudio.Played[^1].GroupName);
            Assert.False(button.CanvasGroup.interactable);
            // Disabling then enabling the object makes the button interactable again, so the
            // click-disable lasts until the next enable.
            button.gameObject.SetActive(false); button.gameObject.SetActive(true);
            Assert.True(button.CanvasGroup.interactable);
            var bs = button.gameObject.AddComponent<ButtonSound>();
            // A custom sound name is played as the group name instead of an enum member.
            bs.customSound = "chime";
            bs.OnPointerClick(null);
            Assert.Equal("chime", MasterAudio.Played[^1].GroupName);
        }

        [Fact]
        public void E5_StimuliPlaysByIdAndChains()
        {
            var grow = ScriptableObject.CreateInstance<StimuliData>();
            // Both clips last 0.5 s: grow scales from 1 to 2 and fade takes alpha from 1 to 0,
            // each linearly.
            grow.duration = 0.5f; grow.useScale = true; grow.scale = AnimationCurve.Linear(0, 1, 1, 2);
            var fade = ScriptableObject.CreateInstance<StimuliData>();
            fade.duration = 0.5f; fade.useAlpha = true; fade.alpha = AnimationCurve.Linear(0, 1, 1, 0);
            // StimuliAnimation is a private nested type, so each entry is created through
            // Activator with non-public access and given fresh event instances.
            var t = typeof(Stimuli).GetNestedType("StimuliAnimation", BindingFlags.NonPublic);
            var anims = Array.CreateInstance(t, 2);
            object Anim(string id, StimuliData d, string next)
            {
                var a = Activator.CreateInstance(t, true);
                Set(a, "id", id); Set(a, "stimuliData", d); Set(a, "nextAnimationId", next);
                Set(a, "onPlay", new UnityEvent()); Set(a, "onComplete", new UnityEvent()); Set(a, "onLoopEnd", new UnityEvent());
                return a;
            }
            // grow names fade as its next id, which makes the player start fade when grow
            // completes.
            anims.SetValue(Anim("grow", grow, "fade"), 0);
            anims.SetValue(Anim("fade", fade, ""), 1);
            Stimuli s = null; CanvasGroup cg = null;
            EngineHost.Build(() => { s = Ui<Stimuli>("star"); cg = s.gameObject.AddComponent<CanvasGroup>(); Set(s, "_stimuliAnimations", anims); });
            EngineHost.Step(1);
            s.UE_Play("unknown"); // no such id: nothing plays
            Assert.Equal(Vector3.one, s.transform.localScale);
            s.UE_Play("grow");
            EngineHost.RunFor(0.25f);
            // Halfway through grow the linear curve gives 1.5; the band allows for the frame step.
            Assert.InRange(s.transform.localScale.x, 1.3f, 1.7f);
            EngineHost.RunFor(0.3f); // grow completes, fade is chained
            Assert.Equal(2f, s.transform.localScale.x, 3);
            EngineHost.RunFor(0.2f);
            // Fade started around 0.55 s, so about 0.2 s later alpha is near 0.6, inside a wide
            // band.
            Assert.InRange(cg.alpha, 0.3f, 0.9f);
            // Pausing by id freezes the alpha, so the next 0.2 s leaves it unchanged.
            s.UE_Pause("fade");
            var paused = cg.alpha;
            EngineHost.RunFor(0.2f);
            Assert.Equal(paused, cg.alpha);
            // Reverting restores scale 1 and alpha 1 at once, without a frame step.
            s.UE_RevertToStartingDynamics();
            Assert.Equal((1f, 1f), (s.transform.localScale.x, cg.alpha));

            // Animatable: start delay shows its colour, then the gradient plays and loops
            var img = s.gameObject.AddComponent<Image>();
            var ga = s.gameObject.AddComponent<global::UI.Generic.Animatable.GraphicAnimatable>();
            // Colour runs from black to white with alpha held at 1, so r reads the position within
            // the loop.
            var grad = new Gradient(); grad.SetKeys(new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            Set(ga, "_graphic", img);
            Set(ga, "_animations", new[] { new global::UI.Generic.Animatable.GraphicAnimatable.Animation { id = "pulse", startDelay = 0.5f, duration = 1f, loop = true, useColor = true, colorOverDuration = grad, startDelayColor = Color.red } });
            ga.Play("pulse");
            Assert.Equal(Color.red, img.color);
            // 1.75 s minus the 0.5 s delay leaves 1.25 s in a 1 s loop, which is 0.25 s into the
            // gradient, where r is 0.25.
            EngineHost.RunFor(1.75f); // 0.25 s into the second loop
            Assert.InRange(img.color.r, 0.2f, 0.3f);

            // ParallaxScreen: a layer moves out along its angle over a leg, then back
            var bg = Ui<RectTransform>("bg");
            // Layer is private and nested, so it is created by reflection like the Stimuli
            // entries.
            var lt = typeof(ParallaxScreen).GetNestedType("Layer", BindingFlags.NonPublic);
            var layer = Activator.CreateInstance(lt, true);
            // A constant curve of 1 leaves the movement unscaled over the 100-unit distance.
            Set(layer, "rectTransform", bg); Set(layer, "movementScaleOverDistance", AnimationCurve.Constant(0, 1, 1));
            Set(layer, "distance", 100f); Set(layer, "movementAngleToDirectionShift", 1f);
            var layers = Array.CreateInstance(lt, 1); layers.SetValue(layer, 0);
            ParallaxScreen px = null;
            // A time range of (1, 1) fixes each leg at 1 s.
            EngineHost.Build(() => { px = Ui<ParallaxScreen>("px"); Set(px, "_changeDirectionTimeRange", new Vector2(1, 1)); Set(px, "_layers", layers); });
            EngineHost.RunFor(0.5f);
            // Half of a 1 s leg over 100 units puts the layer near 50.
            Assert.InRange(bg.anchoredPosition.x, 45f, 55f);
            EngineHost.RunFor(0.75f);
            // At 1.25 s the layer is 0.25 s into the leg back, so near 75.
            Assert.InRange(bg.anchoredPosition.x, 70f, 80f);
        }
            [Fact]
        public void E5_ImagesMeshesTweensAndDynamics()
        {
            // UGenImage copies its settings onto the Image; UGenRawImage fits the fitter to the texture's aspect
            var canvas = Ui<Canvas>("canvas"); ((RectTransform)canvas.transform).sizeDelta = new Vector2(400, 300);
            var cgCanvas = canvas.gameObject.AddComponent<CanvasGroup>();
            UGenImage ui = null; UGenRawImage raw = null; UGenUIMesh mesh = null; MeshRenderer inner = null;
            // The 200 by 100 texture backs both the sprite and the raw image.
            var tex = new Texture2D(200, 100);
            EngineHost.Build(() =>
            {
                ui = Ui<UGenImage>("img", canvas.transform);
                Set(ui, "sourceImage", Sprite.Create(tex, new Rect(0, 0, 200, 100), Vector2.zero));
                Set(ui, "imageType", Image.Type.Filled); Set(ui, "fillAmount", 0.4f); Set(ui, "filledMethod", Image.FillMethod.Radial90);
                Set(ui, "fillClockwise", false); Set(ui, "preserveAspectRatio", true); Set(ui, "color", Color.red);
                raw = Ui<UGenRawImage>("raw", canvas.transform);
                Set(raw, "rawImageTexture", tex);
                mesh = Ui<UGenUIMesh>("mesh", canvas.transform);
                // useParentCanvasGroupAlpha ties the mesh's visibility to cgCanvas.
                Set(mesh, "normalScale", new Vector3(1, 2, 1)); Set(mesh, "useParentCanvasGroupAlpha", true);
                // The child MeshRenderer is made outside the UI helper, to check that renderers
                // below the mesh follow the group too.
                inner = new GameObject("part").AddComponent<MeshRenderer>(); inner.transform.SetParent(mesh.transform);
            });
            var im = ui.GetComponent<Image>();
            Assert.True(im.preserveAspect && !im.fillClockwise && im.raycastTarget);
            Assert.Equal((0.4f, Image.FillMethod.Radial90, Color.red), (im.fillAmount, im.fillMethod, im.color));
            // The aspect is the texture width over its height, 200 / 100 = 2, and the fitter is
            // set to fit inside its parent.
            raw.UpdateImageWithAspectRatio();
            Assert.Equal(tex, raw.RawImage.texture);
            Assert.Equal((2f, AspectRatioFitter.AspectMode.FitInParent), (raw.AspectRatioFitterHelper.aspectRatio, raw.AspectRatioFitterHelper.aspectMode));

            // UGenUIMesh: scaled to canvas units; the mesh renderers follow the canvas group's visibility
            Assert.Equal(new Vector3(100, 200, 100), mesh.transform.localScale);
            // These checks follow the alpha change without a frame step, and the mesh's own
            // CanvasGroup takes the parent's alpha.
            cgCanvas.alpha = 0f;
            Assert.False(mesh.MeshRenderer.enabled || inner.enabled);
            Assert.Equal(0f, mesh.CanvasGroup.alpha);
            cgCanvas.alpha = 0.5f;
            Assert.True(mesh.MeshRenderer.enabled && inner.enabled);
            ((RectTransform)mesh.transform).sizeDelta = new Vector2(200, 100);
            mesh.CalculateAndApplyScaling(); // ratios 2 and 3: the smallest fits
            Assert.Equal(200f, mesh.transform.localScale.x);
            // The fit mode is switched through its field, then CalculateAndApplyScaling runs again
            // and picks the larger ratio.
            Set(mesh, "m_FitMode", UGenUIMesh.FitMode.Largest);
            mesh.CalculateAndApplyScaling();
            Assert.Equal(300f, mesh.transform.localScale.y);

            // UGenRectTransformTween: grows to its set size in a second, then yoyos back
            var tw = Ui<UGenRectTransformTween>("tween");
            // The tween runs from 200 by 100 to 400 by 150.
            tw.RectTransform.sizeDelta = new Vector2(200, 100); Set(tw, "sizeToTweenTo", new Vector2(400, 150));
            tw.StartTween();
            // After 1 s the width is close to 400; after one more second the yoyo has brought the
            // height back near 100.
            EngineHost.RunFor(1f);
            Assert.InRange(tw.RectTransform.sizeDelta.x, 390f, 400f);
            EngineHost.RunFor(1f);
            Assert.InRange(tw.RectTransform.sizeDelta.y, 100f, 105f);

            // CanvasGroupAnimatable: delay value, then the opacity curve, ending on its last value
            var cga = Ui<global::UI.Generic.Animatable.CanvasGroupAnimatable>("fader");
            var fade = new global::UI.Generic.Animatable.CanvasGroupAnimatable.Animation { id = "out", startDelay = 0.5f, duration = 1f };
            // Opacity follows a 1-to-0 curve over the 1 s duration, and 0.25 is shown during the
            // 0.5 s delay.
            fade.opacity = new() { use = true, scaleOverDuration = AnimationCurve.Linear(0, 1, 1, 0), startDelayValue = 0.25f };
            Set(cga, "_canvasGroup", cga.gameObject.AddComponent<CanvasGroup>()); Set(cga, "_animations", new[] { fade });
            var fg = cga.GetComponent<CanvasGroup>();
            cga.Play("out");
            Assert.Equal(0.25f, fg.alpha);
            EngineHost.RunFor(1f);
            // At 1 s: 0.5 s of delay, then 0.5 s into the curve, which gives 0.5.
            Assert.InRange(fg.alpha, 0.4f, 0.6f);
            EngineHost.RunFor(1f);
            // After 2 s the animation has ended and alpha holds the curve's last value.
            Assert.Equal(0f, fg.alpha);
            fade.opacity.use = false; fg.alpha = 1f;
            cga.Play("out"); // opacity off: the delay leaves the group shown
            Assert.Equal(1f, fg.alpha);

            // RandomTransformDynamics: random position (anchored for UI) and uniform scale on awake and on enable
            var rtd = typeof(RandomTransformDynamics);
            // Builds an instance of the private field's type, turns use on and fills the from and
            // to bounds.
            object Range(string field, object from, object to)
            {
                var v = Activator.CreateInstance(rtd.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).FieldType, true);
                Set(v, "use", true); Set(v, "from", from); Set(v, "to", to); return v;
            }
            RandomTransformDynamics uiDyn = null, worldDyn = null;
            EngineHost.Build(() =>
            {
                uiDyn = Ui<RandomTransformDynamics>("confetti", canvas.transform); worldDyn = Add<RandomTransformDynamics>("rock");
                foreach (var d in new[] { uiDyn, worldDyn })
                {
                    Set(d, "_onEnable", true); Set(d, "_position", Range("_position", new Vector3(10, 10, 0), new Vector3(20, 20, 0)));
                    // Rotation gets a fresh instance with use not set, so rotation is not part of
                    // these checks.
                    Set(d, "_rotation", Activator.CreateInstance(rtd.GetField("_rotation", BindingFlags.NonPublic | BindingFlags.Instance).FieldType, true));
                    Set(d, "_scale", Range("_scale", 2f, 3f));
                }
            });
            // The object under the canvas is placed through anchoredPosition, the plain object
            // through its world position.
            var ap = ((RectTransform)uiDyn.transform).anchoredPosition;
            Assert.True(ap.x >= 10 && ap.x <= 20 && ap.y >= 10 && worldDyn.transform.position.y >= 10);
            var sc = worldDyn.transform.localScale;
            // Scale is one random value between 2 and 3 applied to all three axes.
            Assert.True(sc.x >= 2 && sc.x <= 3 && sc.x == sc.y && sc.y == sc.z);
            // With _onEnable set, a re-enable draws new values.
            worldDyn.gameObject.SetActive(false); worldDyn.gameObject.SetActive(true);
            Assert.NotEqual(sc, worldDyn.transform.localScale);

            // StimuliManager: clears the showcase (and the routine host) and loads the start scene
            bool loaded = false;
            EngineHost.RegisterScene("Start", () => loaded = true);
            var sm = Add<StimuliManager>(); Set(sm, "_sceneName", "Start");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<EvviNex.TRoutines.Internal.RoutineUnityHost>());
            // The switch takes a frame; afterwards the canvas, the manager and the routine host
            // are destroyed, and Unity's == reports them as null.
            StimuliManager.instance.UE_ShowScene();
            EngineHost.Step(1);
            Assert.True(loaded && canvas == null && sm == null);
            Assert.Null(UnityEngine.Object.FindObjectOfType<EvviNex.TRoutines.Internal.RoutineUnityHost>());
        }
    }
}
