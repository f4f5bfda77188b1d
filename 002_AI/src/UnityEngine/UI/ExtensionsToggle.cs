/*
 * On/off UI control that can belong to an ExtensionsToggleGroup. Clicks and submits flip isOn
 * through InternalToggle. Set stores the value, lets the group force it back on or tells the group
 * when it turns on, fades the graphic and raises onValueChanged. Enable and disable register and
 * unregister the toggle with its group without changing which group is assigned.
 */
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Extensions/Extensions Toggle", 31), RequireComponent(typeof(RectTransform))]
    public class ExtensionsToggle : Selectable, IPointerClickHandler, IEventSystemHandler, ISubmitHandler, ICanvasElement
    {
        // Fields
        public Graphic graphic;
        [SerializeField] private ExtensionsToggleGroup m_Group;
        [FormerlySerializedAs("m_IsActive"), SerializeField, Tooltip("Is the toggle currently on or off?")] private bool m_IsOn;
        // Properties
        public ExtensionsToggleGroup group
        {
            get
            {
                return this.m_Group;
            }
            set
            {
                // Changing the group re-registers the toggle and snaps the graphic to the current
                // value without animation.
                this.SetToggleGroup(value, true);
                this.PlayEffect(true);
            }
        }
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        // Events
        public ToggleEvent onValueChanged = new ToggleEvent();
        // Methods
        protected ExtensionsToggle()
        {
        }

        public virtual void Rebuild(CanvasUpdate executing)
        {
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Passing the current group with setMemberValue false only re-registers the toggle.
            // The group is unchanged, so no NotifyToggleOn is sent.
            this.SetToggleGroup(this.m_Group, false);
            this.PlayEffect(true);
        }

        protected override void OnDisable()
        {
            // Null with setMemberValue false unregisters the toggle but keeps m_Group, so OnEnable
            // can rejoin the same group.
            this.SetToggleGroup(null, false);
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            if (this.graphic != null)
            {
                // Syncs from an animated graphic. Writing the visible state into m_IsOn first
                // makes the following Set see a change, so Set runs group handling, the effect and
                // the callback toward the opposite value.
                bool isVisible = !Mathf.Approximately(this.graphic.canvasRenderer.GetColor().a, 0f);
                if (this.m_IsOn != isVisible)
                {
                    this.m_IsOn = isVisible;
                    this.Set(!isVisible);
                }
            }
            base.OnDidApplyAnimationProperties();
        }

        private void SetToggleGroup(ExtensionsToggleGroup newGroup, bool setMemberValue)
        {
            ExtensionsToggleGroup oldGroup = this.m_Group;
            if (this.m_Group != null)
            {
                this.m_Group.UnregisterToggle(this);
            }
            if (setMemberValue)
            {
                this.m_Group = newGroup;
            }
            if ((this.m_Group != null) && this.IsActive())
            {
                this.m_Group.RegisterToggle(this);
            }
            // A newly assigned group is told when this toggle is already on and active.
            if (((newGroup != null) && (newGroup != oldGroup)) && (this.isOn && this.IsActive()))
            {
                this.m_Group.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get
            {
                return this.m_IsOn;
            }
            set
            {
                this.Set(value);
            }
        }

        private void Set(bool value)
        {
            this.Set(value, true);
        }

        private void Set(bool value, bool sendCallback)
        {
            // An unchanged value does nothing, so no callback fires.
            if (this.m_IsOn != value)
            {
                this.m_IsOn = value;
                // Example: in a group with allowSwitchOff false where this is the only toggle on,
                // a click sets false. The group then reports none on, so the value is forced back
                // to true and the callback reports true.
                if ((this.m_Group != null) && this.IsActive() && (this.m_IsOn || (!this.m_Group.AnyTogglesOn() && !this.m_Group.allowSwitchOff)))
                {
                    this.m_IsOn = true;
                    this.m_Group.NotifyToggleOn(this);
                }
                this.PlayEffect(this.toggleTransition == ToggleTransition.None);
                if (sendCallback)
                {
                    this.onValueChanged.Invoke(this.m_IsOn);
                }
            }
        }

        private void PlayEffect(bool instant)
        {
            if (this.graphic != null)
            {
                // Fades to full or zero alpha over 0.1 s, or instantly. The last argument ignores
                // time scale.
                this.graphic.CrossFadeAlpha(this.m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
            }
        }

        protected override void Start()
        {
            this.PlayEffect(true);
        }

        private void InternalToggle()
        {
            // Inactive or non-interactable toggles ignore both clicks and submits.
            if (this.IsActive() && this.IsInteractable())
            {
                this.isOn = !this.isOn;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only the left mouse button toggles.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                this.InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            this.InternalToggle();
        }


        // Properties
        Transform ICanvasElement.transform
        {
            get
            {
                return base.transform;
            }
        }

        public enum ToggleTransition
        {
            None,
            Fade
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }
}
