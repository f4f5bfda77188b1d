// Stand-in for Unity UI: ScrollRect, InputField and Dropdown (values kept, content moved plainly, events fire).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [ExecuteAlways, DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        /// <summary>
        /// Visibility and spacing are only stored: this stub never hides a scrollbar or shrinks the
        /// viewport, as Unity's auto-hide modes do.
        /// </summary>
        [SerializeField] ScrollbarVisibility m_HorizontalScrollbarVisibility, m_VerticalScrollbarVisibility;
        [SerializeField] float m_HorizontalScrollbarSpacing, m_VerticalScrollbarSpacing;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Normalized = new Vector2(0f, 1f), m_Velocity, m_LastDragPosition;
        bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Scrollbar horizontalScrollbar { get => m_HorizontalScrollbar; set => m_HorizontalScrollbar = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get => m_HorizontalScrollbarVisibility; set => m_HorizontalScrollbarVisibility = value; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        public Vector2 normalizedPosition { get => m_Normalized; set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
        public float horizontalNormalizedPosition { get => m_Normalized.x; set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => m_Normalized.y; set => SetNormalizedPosition(value, 1); }

        // Content hidden beyond the viewport along an axis.
        float Hidden(int axis) => m_Content == null ? 0f : m_Content.rect.size[axis] - viewRect.rect.size[axis];

        // 0 shows the content's left/bottom edge, 1 its right/top edge; the content is moved to match.
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            // The position is a stored value rather than one read back from the content's bounds
            // as in Unity, and onValueChanged fires at once here, where Unity fires it from
            // LateUpdate.
            if (m_Normalized[axis] == value) return;
            var n = m_Normalized; n[axis] = value; m_Normalized = n;
            float hidden = Hidden(axis);
            if (m_Content != null && hidden > 0f)
            {
                var p = m_Content.anchoredPosition;
                p[axis] = axis == 0 ? -hidden * value : hidden * (1f - value);
                m_Content.anchoredPosition = p;
            }
            UpdateScrollbars();
            m_OnValueChanged.Invoke(m_Normalized);
        }

        void UpdateScrollbars()
        {
            // Values are only pushed to the scrollbars: this stub does not listen to them, so
            // dragging a scrollbar never moves the content as it does in Unity.
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(m_Normalized.x);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(m_Normalized.y);
        }

        void MoveContentBy(Vector2 delta)
        {
            if (m_Content == null) return;
            if (!m_Horizontal) delta.x = 0; if (!m_Vertical) delta.y = 0;
            if (delta == Vector2.zero) return;
            var p = m_Content.anchoredPosition + delta;
            float hx = Hidden(0), hy = Hidden(1);
            // Elastic gets no pull-back here and acts like Unrestricted, whereas Unity springs
            // content dragged past its edges back using the elasticity.
            if (m_MovementType == MovementType.Clamped)
            {
                p.x = hx > 0 ? Mathf.Clamp(p.x, -hx, 0) : 0; p.y = hy > 0 ? Mathf.Clamp(p.y, 0, hy) : 0;
            }
            m_Content.anchoredPosition = p;
            var n = m_Normalized;
            if (hx > 0) n.x = -p.x / hx;
            if (hy > 0) n.y = 1f - p.y / hy;
            if (n != m_Normalized) { m_Normalized = n; UpdateScrollbars(); m_OnValueChanged.Invoke(n); }
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true; m_LastDragPosition = eventData.position;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var delta = eventData.position - m_LastDragPosition;
            m_LastDragPosition = eventData.position;
            MoveContentBy(delta);
            if (m_Inertia && Time.unscaledDeltaTime > 0) m_Velocity = delta / Time.unscaledDeltaTime;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            // Unity also turns horizontal wheel motion into vertical scrolling on a vertical-only
            // view; this stub keeps each axis as given.
            var d = data.scrollDelta; d.y *= -1;
            MoveContentBy(d * m_ScrollSensitivity);
        }

        // Inertia: the content keeps moving and slows by the deceleration rate.
        protected virtual void LateUpdate()
        {
            if (m_Dragging || m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Inertia) { m_Velocity = Vector2.zero; return; }
            if (m_Velocity.sqrMagnitude < 1f) { m_Velocity = Vector2.zero; return; }
            MoveContentBy(m_Velocity * dt);
            m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
        }

        /// <summary>
        /// Empty here, whereas Unity updates the content bounds and scrollbar sizes after layout.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1;
        public virtual float preferredWidth => -1;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => -1;
        public virtual float preferredHeight => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => -1;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] EndEditEvent m_OnEndEdit = new EndEditEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool isFocused { get; private set; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public EndEditEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = value;
            if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
        /// <summary>
        /// No text is ever typed in this stub: activation only sets the focus flag, whereas Unity
        /// starts editing and reads keyboard input.
        /// </summary>
        public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }
        public void DeactivateInputField() { if (!isFocused) return; isFocused = false; m_OnEndEdit.Invoke(m_Text); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        /// <summary>
        /// Submitting here fires onSubmit and ends editing straight away; Unity instead starts
        /// editing when the field is not focused.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); } }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
        }
        [Serializable] public class OptionDataList { [SerializeField] List<OptionData> m_Options = new List<OptionData>(); public List<OptionData> options { get => m_Options; set => m_Options = value; } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        public Text captionText { get => m_CaptionText; set => m_CaptionText = value; }
        public Image captionImage { get => m_CaptionImage; set => m_CaptionImage = value; }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        void Set(int v, bool sendCallback = true)
        {
            int c = options.Count == 0 ? 0 : Mathf.Clamp(v, 0, options.Count - 1);
            if (c == m_Value) return;
            m_Value = c;
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            var data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data?.image; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        }
        public void AddOptions(List<OptionData> opts) { options.AddRange(opts); RefreshShownValue(); }
        public void AddOptions(List<string> opts) { foreach (var s in opts) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> opts) { foreach (var s in opts) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Show and Hide are empty, so no option list ever opens, unlike Unity, which builds the
        /// list from its template; a choice is made here only by setting value.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
