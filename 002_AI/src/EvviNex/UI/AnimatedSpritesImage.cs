/*
 * Steps a UI Image through an array of per-frame settings, applying each frame's sprite, color,
 * anchored position and size. SetSpriteFrame is the central path: it wraps the requested index
 * into the array, then sets the sprite and calls SetFrameColor, SetFramePosition and SetFrameSize
 * in that order. Playback runs as a TRoutine that waits FrameDelay frames between steps and loops
 * through the wrap until stopped. Frame colors can be replaced by one override color or by colors
 * sampled from a gradient spread evenly over the frames. Odin inspector callbacks keep these two
 * modes mutually exclusive and refresh the per-frame display fields.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvviNex;
using EvviNex.TRoutines;
using System;

namespace EvviNex.UI
{
    /// <summary>
    /// The Image is resolved through GetComponentIfNull, with the image field as its cache.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class AnimatedSpritesImage : UIBehaviour
    {
        private const string imageFrameSettingsTitle = "Image Frame Settings";
        private const string frameAnimationInfoTitle = "Frame Animation Info";
        private const string frameAnimationPlayMethodsTitle = "Frame Animation Play Methods";
        private const string frameAnimationOtherMethodsTitle = "Frame Animation Other Methods";
        private const string frameSettingsTitle = "Frame Settings";
        private const string changeFramesTitle = "Change Frames";
        private const float wideLabelWidth = 180f;
        private const float mediumLabelWidth = 70f;
        private const string globalSettingsTitle = "Global Frame Settings";

        private Image image;

        public Image Image => this.GetComponentIfNull(ref image);

        [SerializeField, Indent, LabelText("Use Sprites"), LabelWidth(wideLabelWidth), OnValueChanged("OnUseSprites"), BoxGroup(globalSettingsTitle)]
        private bool useSprites = true;

        /// <summary>
        /// When true, the RectTransform keeps its current anchored position; when false, each
        /// frame's Position is applied.
        /// </summary>
        [SerializeField, Indent, LabelText("Use RectTransform Pos"), LabelWidth(wideLabelWidth), BoxGroup(globalSettingsTitle)]
        private bool overrideFramePositions = false;

        /// <summary>
        /// When true, the RectTransform keeps its current size; when false, each frame's
        /// WidthAndHeight is applied.
        /// </summary>
        [SerializeField, Indent, LabelText("Use RectTransform Size"), LabelWidth(wideLabelWidth), BoxGroup(globalSettingsTitle)]
        private bool overrideFrameSizes = false;
        
        [SerializeField, Indent, LabelText("Use Override Color"), LabelWidth(wideLabelWidth), BoxGroup(globalSettingsTitle), OnValueChanged("OnOverrideFrameColors")]
        private bool overrideFrameColors = false;

        /// <summary>
        /// Replaces each frame's own color while overrideFrameColors is set; it is also copied into
        /// every frame's OverrideColor for display.
        /// </summary>
        [SerializeField, Indent, ShowIf("overrideFrameColors"), LabelText("Color Override"), LabelWidth(150f), BoxGroup(globalSettingsTitle)]
        private Color framesColorOverride = Color.white;

        [SerializeField, Indent, LabelText("Use Gradient Color"), LabelWidth(wideLabelWidth), BoxGroup(globalSettingsTitle), OnValueChanged("OnUseGradientColors")]
        private bool useGradientColors = false;

        /// <summary>
        /// Key colors for the gradient; SetGradientValues places them at evenly spaced times from 0
        /// to 1.
        /// </summary>
        [SerializeField, Indent]
        [ShowIf("useGradientColors")]
        [BoxGroup(globalSettingsTitle)]
        private Color[] gradientColors;

        /// <summary>
        /// One gradient sample per frame; SetFrameColor resizes it to imageFrames.Length before
        /// indexing it with a frame index.
        /// </summary>
        [HideIf("HasImageFramesCountChanged"), HideInInspector, HideIf("IsGradientColorsArrayEmpty"), Indent, ShowIf("useGradientColors"), BoxGroup(globalSettingsTitle), ListDrawerSettings(HideAddButton = true, DraggableItems = false, IsReadOnly = true), ReadOnly]
        private Color[] gradientLerp;
        private Gradient gradient;

        [SerializeField, BoxGroup(imageFrameSettingsTitle)]
        private ImageFrameSettings[] imageFrames;

        private int frameIndex = 0;

        private bool IsGradientColorsArrayEmpty => gradientColors.IsNullOrEmpty();

        private int previousImageFramesCount = -1;

        /// <summary>
        /// Used as an inspector HideIf condition, but it also has a side effect: while gradients
        /// are on and frames exist, a change in the frame count since the last read recomputes the
        /// gradient and override colors. In that case it returns false; otherwise it returns true.
        /// Starting previousImageFramesCount at -1 makes the first such read always recompute.
        /// </summary>
        private bool HasImageFramesCountChanged {
            get {
                var isEqual = true;

                if (useGradientColors && imageFrames.IsGreaterThanZero()) {
                    if (imageFrames.Length != previousImageFramesCount) {
                        SetGradientValues();
                        SetOverrideColorValues();
                    }

                    previousImageFramesCount = imageFrames.Length;

                    return false;
                }

                return isEqual;
            }
        }

        /// <summary>
        /// Toggles the override display on every frame; turning it on hides each frame's gradient
        /// field.
        /// </summary>
        private void EnableOverrideColorPropertyInList(bool enabled) {
            if(imageFrames.IsGreaterThanZero()) {
                for(int i = 0, length = imageFrames.Length; i < length; i++) {
                    // ImageFrameSettings is a struct, so calling through imageFrames[i] changes
                    // the array element itself rather than a copy.
                    imageFrames[i].OnOverrideChanged(enabled);
                }
            }
        }

        /// <summary>
        /// Turning the override on switches gradients off, so the two color modes are never both
        /// set from the inspector. Turning it off does not switch gradients back on.
        /// </summary>
        private void OnOverrideFrameColors(bool value) {
            if(value) {
                useGradientColors = false;
                SetOverrideColorValues();
                EnableOverrideColorPropertyInList(true);

                return;                
            }

            EnableOverrideColorPropertyInList(false);
        }

        private void OnUseSprites(bool value) {
            
        }

        /// <summary>
        /// Toggles the gradient display on every frame; turning it on hides each frame's override
        /// field.
        /// </summary>
        private void EnableGradientPropertyInList(bool enabled) {
            if (imageFrames.IsGreaterThanZero()) {
                for (int i = 0, length = imageFrames.Length; i < length; i++) {
                    imageFrames[i].OnGradientChanged(enabled);
                }
            }
        }

        /// <summary>
        /// Turning gradients on switches the override off and resizes gradientLerp to the frame
        /// count before sampling. The sampling writes each frame's GradientColor.
        /// </summary>
        private void OnUseGradientColors(bool value) {
            if(value) {
                overrideFrameColors = false;

                if(gradientLerp.IsNullOrEmpty() || gradientLerp.Length != imageFrames.Length ) {
                    gradientLerp = new Color[imageFrames.Length];
                    gradientLerp.ForEach((Color c) => c = Color.white);
                }

                SetGradientValues();
                EnableGradientPropertyInList(true);

                return;
            }

            EnableGradientPropertyInList(false);
        }

        /// <summary>
        /// Snapshot of gradientColors from the last SetFrameColor call, used to detect edited key
        /// colors.
        /// </summary>
        private Color[] previousFrameColors;

        /// <summary>
        /// Each playback step waits this many update frames before moving on; 0 passes straight to
        /// TRoutine.WaitFrames.
        /// </summary>
        [ShowInInspector, LabelText("Frame Delay"), PropertyTooltip("Number of update frames to skip before going to next sprite in animation."), BoxGroup(frameAnimationInfoTitle), MinValue(0), MaxValue(1024), Indent]
        public int FrameDelay { get; set; }

        [ShowInInspector, LabelText("Current Frame"), BoxGroup(frameAnimationInfoTitle), Indent]
        public int CurrentFrame {
            get {
                return frameIndex;
            }
            // Setting goes through SetSpriteFrame, so an out-of-range value is replaced by its
            // wrapped index before it is stored.
            set {
                frameIndex = value;
                SetSpriteFrame(frameIndex);
            }
        }

        [ShowInInspector, LabelText("Total Frames"), BoxGroup(frameAnimationInfoTitle), Indent]
        public int TotalFrames {
            get {
                if (!imageFrames.IsGreaterThanZero())
                    return 0;

                return imageFrames.Length;
            }
        }

        [ShowInInspector, LabelText("Is Animation Playing?"), BoxGroup(frameAnimationInfoTitle), Indent]
        public bool IsAnimationPlaying => isAnimationPlaying;

        /// <summary>
        /// StopAnimation runs first, which ends any running routine and resets the flag. The flag
        /// must be set to true after that call, or the new loop would exit at once.
        /// </summary>
        [HideInEditorMode, Button("Play Animation Forward"), HorizontalGroup(frameAnimationPlayMethodsTitle), PropertyOrder(10)]
        public void PlayForwardAnimation() {
            StopAnimation();

            isAnimationPlaying = true;
            animationRoutine = TRoutine.Start(this, SpriteAnimationForwardRoutine()).SetPhase(RoutinePhase.Update);
        }

        [HideInEditorMode, Button("Play Animation Backward"), HorizontalGroup(frameAnimationPlayMethodsTitle), PropertyOrder(11)]
        public void PlayBackwardAnimation() {
            StopAnimation();

            isAnimationPlaying = true;
            animationRoutine = TRoutine.Start(this, SpriteAnimationBackwardRoutine()).SetPhase(RoutinePhase.Update);
        }

        /// <summary>
        /// Clearing the flag also ends the routine's while loop. The image always returns to frame
        /// 0, even after backward playback.
        /// </summary>
        [HideInEditorMode, Button("Stop Animation"), HorizontalGroup(frameAnimationOtherMethodsTitle), PropertyOrder(12)]
        public void StopAnimation() {
            isAnimationPlaying = false;
            animationRoutine.Stop();
            
            JumpToFirstFrame();
        }

        /// <summary>
        /// Pausing only suspends the routine; isAnimationPlaying stays true while paused.
        /// </summary>
        [HideInEditorMode, Button("Toggle Pause Animation"), HorizontalGroup(frameAnimationOtherMethodsTitle), PropertyOrder(13)]
        public void TogglePauseAnimation() {
            animationRoutine.TogglePaused();
        }

        public void PauseAnimation(bool isPaused) {
            animationRoutine.Pause(isPaused);
        }

        private bool isAnimationPlaying = false;

        /// <summary>
        /// Starts as TRoutine.Null, so Stop and Pause calls made before any playback act on that
        /// handle.
        /// </summary>
        private TRoutine animationRoutine = TRoutine.Null;

        /// <summary>
        /// Shows frame 0 for the first delay, then advances once per wait. NextFrame wraps past the
        /// last frame, so the animation loops until stopped.
        /// </summary>
        IEnumerator SpriteAnimationForwardRoutine() {
            JumpToFirstFrame();
            while (IsAnimationPlaying) {
                yield return TRoutine.WaitFrames(FrameDelay);
                NextFrame();
            }
        }

        /// <summary>
        /// Mirror of the forward routine: it starts on the last frame, and PreviousFrame wraps from
        /// 0 back to the end.
        /// </summary>
        IEnumerator SpriteAnimationBackwardRoutine() {
            JumpToLastFrame();
            while (IsAnimationPlaying) {
                yield return TRoutine.WaitFrames(FrameDelay);
                PreviousFrame();
            }
        }

        public void JumpToFrame(int index) {
            frameIndex = index;
            SetSpriteFrame(frameIndex);
        }

        [Button("First Frame"), HorizontalGroup(frameSettingsTitle), PropertyOrder(0)]
        private void JumpToFirstFrame() {
            frameIndex = 0;
            SetSpriteFrame(frameIndex);
        }

        /// <summary>
        /// With no frames this falls back to 0 instead of -1.
        /// </summary>
        [Button("Last Frame"), HorizontalGroup(frameSettingsTitle), PropertyOrder(1)]
        private void JumpToLastFrame() {
            frameIndex = imageFrames.IsGreaterThanZero() ? imageFrames.Length - 1 : 0;
            SetSpriteFrame(frameIndex);
        }

        /// <summary>
        /// No bounds check here: with 4 frames, index 3 becomes 4, and SetSpriteFrame's WrapIndex
        /// turns it into a valid index before it is stored.
        /// </summary>
        [Button("Next Frame"), HorizontalGroup(changeFramesTitle), PropertyOrder(1)]
        private void NextFrame() {
            frameIndex++;
            SetSpriteFrame(frameIndex);
        }

        [Button("Previous Frame"), HorizontalGroup(changeFramesTitle), PropertyOrder(0)]
        private void PreviousFrame() {
            frameIndex--;
            SetSpriteFrame(frameIndex);
        }

        /// <summary>
        /// Reapplies the current frame on every inspector redraw, so edits to frame settings show
        /// on the Image at once.
        /// </summary>
        [OnInspectorGUI]
        private void OnInspectorGUI() {
            if (imageFrames.IsGreaterThanZero()) {
                SetSpriteFrame(frameIndex);
            }
        }

        /// <summary>
        /// Every frame change passes through here. The frame's stored Color is passed as the base
        /// color, and SetFrameColor may replace it with the override or the gradient sample.
        /// </summary>
        private void SetSpriteFrame(int index) {
            if (imageFrames.IsGreaterThanZero()) {
                frameIndex = CollectionEx.WrapIndex(index, imageFrames);
                this.Image.sprite = imageFrames[frameIndex].Sprite;
                SetFrameColor(frameIndex, imageFrames[frameIndex].Color);
                SetFramePosition(frameIndex);
                SetFrameSize(frameIndex);

                return;
            }
            
            // With no frames, the index resets to 0, the sprite is cleared and the color is set to
            // white. Position and size are left as they are, because both helpers need frames to
            // apply anything.
            frameIndex = 0;
            this.Image.sprite = null;
            SetFrameColor(frameIndex, Color.white);
            SetFramePosition(frameIndex);
            SetFrameSize(frameIndex);
        }

        /// <summary>
        /// When useSprites is false, clears the sprite and sets the image alpha to 0; otherwise the
        /// current sprite is assigned back unchanged.
        /// </summary>
        private void SetFrameSprite(int index) {
            var sprite = this.Image.sprite;

            if(!useSprites) {
                sprite = null;
                this.Image.SetAlpha(0f);
            }

            this.Image.sprite = sprite;
        }

        /// <summary>
        /// The index is expected to be already wrapped by SetSpriteFrame.
        /// </summary>
        private void SetFramePosition(int index) {
            var anchoredPos = this.Image.rectTransform.anchoredPosition;

            if(!overrideFramePositions && imageFrames.IsGreaterThanZero()) {
                anchoredPos = imageFrames[index].Position;
            }

            this.Image.rectTransform.anchoredPosition = anchoredPos;
        }

        private void SetFrameSize(int index) {
            var sizeDelta = this.Image.rectTransform.GetWidthAndHeight();

            if(!overrideFrameSizes && imageFrames.IsGreaterThanZero()) {
                sizeDelta = imageFrames[index].WidthAndHeight;
            }

            this.Image.rectTransform.SetWidthAndHeight(sizeDelta);
        }

        /// <summary>
        /// Only fills the read-only OverrideColor display field; the color actually shown comes
        /// from framesColorOverride in SetFrameColor.
        /// </summary>
        private void SetOverrideColorValues() {
            if (overrideFrameColors && imageFrames.IsGreaterThanZero()) {
                for(int i = 0, length = imageFrames.Length; i < length; i++) {
                    imageFrames[i].OverrideColor = framesColorOverride;
                }
            }
        }

        /// <summary>
        /// Builds a gradient whose keys are spread evenly over 0 to 1, then samples it once per
        /// frame at evenly spaced times. Each sample is stored in gradientLerp and in the frame's
        /// GradientColor. Finally the Image takes the sample for the current frame.
        /// </summary>
        private void SetGradientValues() {
            if(useGradientColors) {
                if (gradientLerp.Length != imageFrames.Length) {
                    gradientLerp = new Color[imageFrames.Length];
                    gradientLerp.ForEach((Color c) => c = Color.white);
                }

                var gradient = new Gradient();
                this.gradient = new Gradient();

                // Color and alpha keys share the same times; each alpha is taken from its key
                // color's own alpha.
                GradientColorKey[] colorKeys = new GradientColorKey[gradientColors.Length];
                GradientAlphaKey[] alphaKeys = new GradientAlphaKey[gradientColors.Length];
                for (int i = 0, length = gradientColors.Length; i < length; i++) {
                    colorKeys[i].color = gradientColors[i];
                    // With 3 key colors the times are 0, 0.5 and 1. Mathf.Max keeps a single key
                    // at time 0 instead of dividing by zero.
                    colorKeys[i].time = (1f / Mathf.Max(1, length - 1)) * i;
                    alphaKeys[i].alpha = gradientColors[i].a;
                    alphaKeys[i].time = (1f / Mathf.Max(1, length - 1)) * i;
                }

                gradient.SetKeys(colorKeys, alphaKeys);

                this.gradient.SetKeys(colorKeys, alphaKeys);

                // Sampled at the same spacing over the frame count: 5 frames are read at 0, 0.25,
                // 0.5, 0.75 and 1.
                for (int i = 0, length = gradientLerp.Length; i < length; i++) {
                    gradientLerp[i] = gradient.Evaluate((1f / Mathf.Max(1, length - 1)) * i);
                    imageFrames[i].GradientColor = gradientLerp[i];
                }

                if (gradientLerp.IsGreaterThanZero()) {
                    int wrappedIndex = CollectionEx.WrapIndex(frameIndex, gradientLerp);
                    this.Image.color = gradientLerp[wrappedIndex];
                }
            }
        }

        /// <summary>
        /// Gradient takes precedence over override, because its branch runs later and overwrites
        /// color when both flags are set. The unmodified newColor is written back into the frame,
        /// so its own color survives either mode.
        /// </summary>
        private void SetFrameColor(int index, Color newColor) {
            var color = newColor;

            if (overrideFrameColors) {
                color = framesColorOverride;
                SetOverrideColorValues();
            }

            if (useGradientColors && imageFrames.IsGreaterThanZero()) {
                if (gradientLerp.IsNullOrEmpty() || gradientLerp.Length != imageFrames.Length) {
                    gradientLerp = new Color[imageFrames.Length];
                    for (int i = 0; i < gradientLerp.Length; i++) {
                        gradientLerp[i] = Color.white;
                    }
                }

                // The snapshot is recreated whenever it is empty or its length no longer matches
                // gradientColors, so the index comparison below stays in range.
                if (previousFrameColors.IsNullOrEmpty() || (!gradientColors.IsNullOrEmpty() &&  previousFrameColors.Length != gradientColors.Length)) {
                    previousFrameColors = new Color[gradientColors.Length];
                    previousFrameColors.ForEach((Color c) => c = Color.white);
                }

                // Rebuilds the gradient when any key color differs from the snapshot, then records
                // the new values. This is how edits in the inspector reach the samples.
                if (gradientColors.IsGreaterThanZero()) {
                    for (int i = 0, length = gradientColors.Length; i < length; i++) {
                        if(gradientColors[i] != previousFrameColors[i]) {
                            SetGradientValues();
                        }

                        previousFrameColors[i] = gradientColors[i];
                    }
                }

                // Safe to index with the frame index, because gradientLerp was resized to
                // imageFrames.Length above.
                color = gradientLerp[index];
            }

            this.Image.color = color;
            if (imageFrames.IsGreaterThanZero()) {
                imageFrames[index].Color = newColor;
            }
        }
    }

    /// <summary>
    /// Per-frame data. OverrideColor and GradientColor are read-only displays filled by the image
    /// component. showOverride and showGradient are kept mutually exclusive by the two callbacks,
    /// and IsBothOverrideAndGradientDisabled hides both fields when neither is set.
    /// </summary>
    [System.Serializable]
    public struct ImageFrameSettings {
        private const string imageFrameSettingsTitle = "Image Frame";

        [BoxGroup(imageFrameSettingsTitle), LabelWidth(60f), DrawWithUnity] public Sprite Sprite;
        [BoxGroup(imageFrameSettingsTitle), LabelWidth(60f), DrawWithUnity] public Color Color;
        [BoxGroup(imageFrameSettingsTitle), LabelWidth(60f), LabelText("Position")] public Vector2 Position;
        [BoxGroup(imageFrameSettingsTitle), LabelWidth(60f), LabelText("Size")] public Vector2 WidthAndHeight;

        [BoxGroup(imageFrameSettingsTitle), LabelWidth(60f), LabelText("Override"), HideIf("IsBothOverrideAndGradientDisabled"), ShowIf("showOverride"), HideIf("showGradient"), ReadOnly]
        public Color OverrideColor;

        [BoxGroup(imageFrameSettingsTitle), LabelWidth(60f), LabelText("Gradient"), HideIf("IsBothOverrideAndGradientDisabled"), ShowIf("showGradient"), HideIf("showOverride"), ReadOnly]
        public Color GradientColor;

        public bool IsBothOverrideAndGradientDisabled => !showOverride && !showGradient;

        [OnValueChanged("OnOverrideChanged")]
        private bool showOverride;

        [OnValueChanged("OnGradientChanged")]
        private bool showGradient;

        public void OnOverrideChanged(bool value) {
            showOverride = value;

            if (value) {
                showGradient = false;
            }
        }

        public void OnGradientChanged(bool value) {
            showGradient = value;

            if (value) {
                showOverride = false;
            }
        }
    }
}
