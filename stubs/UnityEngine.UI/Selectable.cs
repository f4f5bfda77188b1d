// Stand-in for Unity UI: Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar and their value types (values kept, events fire).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [Range(1, 5), SerializeField] float m_ColorMultiplier;
        [SerializeField] float m_FadeDuration;
        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color32(255, 255, 255, 255), m_HighlightedColor = new Color32(245, 245, 245, 255),
            m_PressedColor = new Color32(200, 200, 200, 255), m_SelectedColor = new Color32(245, 245, 245, 255),
            m_DisabledColor = new Color32(200, 200, 200, 128), m_ColorMultiplier = 1f, m_FadeDuration = 0.1f
        };
        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor
            && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        public override bool Equals(object obj) => obj is ColorBlock o && Equals(o);
        public override int GetHashCode() => normalColor.GetHashCode();
        public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
        public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] Sprite m_HighlightedSprite, m_PressedSprite, m_SelectedSprite, m_DisabledSprite;
        public Sprite highlightedSprite { get => m_HighlightedSprite; set => m_HighlightedSprite = value; }
        public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
        public Sprite selectedSprite { get => m_SelectedSprite; set => m_SelectedSprite = value; }
        public Sprite disabledSprite { get => m_DisabledSprite; set => m_DisabledSprite = value; }
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        [SerializeField] Mode m_Mode;
        [SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;
        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [ExecuteAlways, DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        static readonly List<Selectable> s_Selectables = new List<Selectable>();
        public static Selectable[] allSelectablesArray => s_Selectables.ToArray();
        public static int allSelectableCount => s_Selectables.Count;

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        bool m_GroupsAllowInteraction = true, isPointerInside, isPointerDown, hasSelection;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set { m_Transition = value; OnSetProperty(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; OnSetProperty(); } }
        public SpriteState spriteState { get => m_SpriteState; set { m_SpriteState = value; OnSetProperty(); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; OnSetProperty(); } }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        // Interactable unless an enclosing CanvasGroup (up to one ignoring its parents) forbids it.
        public virtual bool IsInteractable()
        {
            m_GroupsAllowInteraction = true;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.interactable) { m_GroupsAllowInteraction = false; break; }
                if (g.ignoreParentGroups) break;
            }
            return m_GroupsAllowInteraction && m_Interactable;
        }

        protected override void Awake() { base.Awake(); if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { base.OnEnable(); if (!s_Selectables.Contains(this)) s_Selectables.Add(this); isPointerDown = false; DoStateTransition(currentSelectionState, true); }
        protected override void OnDisable() { s_Selectables.Remove(this); InstantClearState(); base.OnDisable(); }
        protected override void OnCanvasGroupChanged() => OnSetProperty();
        protected virtual void InstantClearState() { isPointerInside = isPointerDown = hasSelection = false; DoStateTransition(SelectionState.Normal, true); }
        void OnSetProperty() => DoStateTransition(currentSelectionState, true);

        // Colour tint applies at once to the target graphic's renderer; sprite swap sets the image override.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // The Animation transition does nothing in this stub, while Unity sets the matching
            // trigger on the Animator.
            if (!gameObject.activeInHierarchy) return;
            if (m_Transition == Transition.ColorTint && m_TargetGraphic != null)
            {
                Color c = state == SelectionState.Disabled ? m_Colors.disabledColor : state == SelectionState.Pressed ? m_Colors.pressedColor
                    : state == SelectionState.Selected ? m_Colors.selectedColor : state == SelectionState.Highlighted ? m_Colors.highlightedColor : m_Colors.normalColor;
                m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
            }
            else if (m_Transition == Transition.SpriteSwap && image != null)
            {
                image.overrideSprite = state == SelectionState.Disabled ? m_SpriteState.disabledSprite : state == SelectionState.Pressed ? m_SpriteState.pressedSprite
                    : state == SelectionState.Selected ? m_SpriteState.selectedSprite : state == SelectionState.Highlighted ? m_SpriteState.highlightedSprite : null;
            }
        }

        /// <summary>
        /// Only Explicit navigation gives a neighbour here; Horizontal, Vertical and Automatic give
        /// null, whereas Unity searches the active selectables for the nearest one in that
        /// direction.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : null;
        public virtual Selectable FindSelectableOnRight() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : null;
        public virtual Selectable FindSelectableOnUp() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null;
        public virtual Selectable FindSelectableOnDown() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null;

        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir == MoveDirection.Left ? FindSelectableOnLeft() : eventData.moveDir == MoveDirection.Right ? FindSelectableOnRight()
                : eventData.moveDir == MoveDirection.Up ? FindSelectableOnUp() : eventData.moveDir == MoveDirection.Down ? FindSelectableOnDown() : null;
            if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; eventData.Use(); }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; DoStateTransition(currentSelectionState, false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; DoStateTransition(currentSelectionState, false); }
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        /// <summary>
        /// Unity also flashes the pressed state briefly on submit; this stub only invokes onClick.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    [RequireComponent(typeof(RectTransform))]
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public ToggleGroup group { get => m_Group; set { SetToggleGroup(value, true); PlayEffect(true); } }
        public bool isOn { get => m_IsOn; set => Set(value); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(true); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }
        protected override void Start() { PlayEffect(true); }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void PlayEffect(bool instant) { if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true); }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        protected List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }

        void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle)) throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
        }

        // Turns every other toggle off.
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

        // Without switch-off, exactly one toggle stays on.
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0) { m_Toggles[0].isOn = true; NotifyToggleOn(m_Toggles[0]); }
            var active = ActiveToggles().ToList();
            if (active.Count > 1)
            {
                var first = GetFirstActiveToggle();
                foreach (var t in active) if (t != first) t.isOn = false;
            }
        }
        public bool AnyTogglesOn() => m_Toggles.Find(x => x.isOn) != null;
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(x => x.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            m_AllowSwitchOff = old;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_FillRect, m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue = 0, m_MaxValue = 1;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        public RectTransform fillRect { get => m_FillRect; set => m_FillRect = value; }
        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        float ClampValue(float input) { float v = Mathf.Clamp(input, minValue, maxValue); return m_WholeNumbers ? Mathf.Round(v) : v; }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            // The fill and handle rects and the direction are never used, so the slider's visuals
            // do not follow the value as Unity's do.
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        /// <summary>
        /// Dragging does not change the value in this stub; Unity sets it from the pointer position
        /// along the slider's direction.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }

    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [Range(0f, 1f), SerializeField] float m_Value;
        [Range(0f, 1f), SerializeField] float m_Size = 0.2f;
        [Range(0, 11), SerializeField] int m_NumberOfSteps;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set => Set(value);
        }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public int numberOfSteps { get => m_NumberOfSteps; set => m_NumberOfSteps = value; }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool sendCallback = true)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old != value && sendCallback) m_OnValueChanged.Invoke(value);
        }
        /// <summary>
        /// Dragging is ignored here, and the handle is never sized or placed from size and value,
        /// unlike Unity, where dragging moves the value and the handle follows it.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }
}
