/*
 * Wires a UI button's click to a handler that plays the current state's sound and can lock the
 * button. On Initialize the base setup runs first. Then the clicked event from buttonClickedData
 * gets this class's handler and is handed to the required BellaRenUIEventClick component, which
 * fires it. A click makes the CanvasGroup non-interactable when DisableButtonOnClicked is set, and
 * enabling the object again restores interactability. The per-state data and color overrides are
 * serialized for the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using EvviNex.TRoutines;
using Sirenix.OdinInspector;

namespace EvviNex.UI
{
    /// <summary>
    /// This class provide all the functionality of a UI button and also provides additional functionality. Please use this class if you want to create button that go above and beyond what the standard Unity button provides.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer)), DisallowMultipleComponent, RequireComponent(typeof(global::UI.Generic.Animatable.GraphicAnimatable), typeof(BellaRenUIEventClick))]
    public class UGenButton : BellaRenUIElement
    {
        /// <summary>
        /// Cached lazily by ClickEvent; the required BellaRenUIEventClick component guarantees it can
        /// be found.
        /// </summary>
        private BellaRenUIEventClick clickEvent = null;
        public BellaRenUIEventClick ClickEvent
        {
            get
            {
                return this.GetComponentIfNull(ref clickEvent);
            }
        }

        /// <summary>
        /// Shown in the inspector but not editable there; PlaySound reads its sound settings.
        /// </summary>
        [ReadOnly, SerializeField]
        private UGenButtonStateData currentButtonState;

        #region UGenButton Color Overrides
        private const string OnButtonClickedEventTitle = "Button Clicked Event Settings";

        private const string OverridesTitle = "Override Settings";
        /// <summary>
        /// Each of the two override flags reveals its palette field below only while it is set,
        /// through Odin's ShowIf.
        /// </summary>
        [BoxGroup(OverridesTitle),Indent(1), PropertyOrder(0)]
        public bool OverrideImageColors = false;

        [Space, BoxGroup(OverridesTitle), Indent(1), ShowIf(nameof(OverrideImageColors)), PropertyOrder(1)]
        public UGenButtonStateColorPalette ImageColorPaletteOverride;

        [BoxGroup(OverridesTitle), Indent(1), PropertyOrder(3)]
        public bool OverrideTextColors = false;

        [Space, BoxGroup(OverridesTitle), Indent(1), ShowIf(nameof(OverrideTextColors)), PropertyOrder(4)]
        public UGenButtonStateColorPalette TextColorPaletteOverride;
        #endregion
        [Space, HideLabel, ListDrawerSettings(Expanded = true), BoxGroup("Button States"), SerializeField]
        private UGenButtonStateData[] buttonStates;
        [Space, HideLabel, BoxGroup("Default Button State"), SerializeField]
        private UGenButtonStateData defaultButtonState;
        [Space, HideLabel, BoxGroup("On Hover Button State"), SerializeField]
        private UGenButtonStateData onHoverButtonState;
        [Space, HideLabel, BoxGroup("On Pressed Button State"), SerializeField]
        private UGenButtonStateData onPressedButtonState;
        [Space, HideLabel, BoxGroup("On Disabled Button State"), SerializeField]
        private UGenButtonStateData onDisabledButtonState;

        [Indent(1), HideLabel, BoxGroup(OnButtonClickedEventTitle), SerializeField]
        private UGenButtonClickedData buttonClickedData;

        protected override void Initialize()
        {
            base.Initialize();
            SetupOnClickEvent();
        }

        /// <summary>
        /// Reactivates button when UGenButton game object is enabled/reactivated.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // Restores clicking after OnButtonClickEvent locked the button, so a re-enabled button
            // is always usable again.
            CanvasGroup.interactable = true;
        }
        public void SetupOnClickEvent()
        {
            // Removing before adding keeps repeated setup calls from leaving the handler
            // registered more than once.
            buttonClickedData.OnButtonClickedEvent.RemoveListener(new UnityAction(OnButtonClickEvent));
            buttonClickedData.OnButtonClickedEvent.AddListener(new UnityAction(OnButtonClickEvent));
            // The click component gets the same UnityEvent instance, so its invocations run the
            // handler added above.
            ClickEvent.UIEvent = buttonClickedData.OnButtonClickedEvent;
        }

        protected virtual void OnButtonClickEvent()
        {
            PlaySound();
            // Sound plays before the lock, so a click that disables the button is still heard.
            CanvasGroup.interactable = !buttonClickedData.DisableButtonOnClicked;
        }

        public void PlaySound()
        {
            // Nothing plays when the current state has sound turned off.
            if (currentButtonState.UsesSound)
            {
                currentButtonState.SoundData.PlaySound();
            }
        }
    }
}
