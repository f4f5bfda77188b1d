// Stand-in for Unity UI: the EventSystems event data, handler interfaces, dispatch and raycasters.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnValidate() { }
        protected virtual void Reset() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnBeforeTransformParentChanged() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        internal void CanvasGroupChanged() => OnCanvasGroupChanged();
        public bool IsDestroyed() => this == null;
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Reset() => m_Used = false;
        public virtual void Use() => m_Used = true;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public BaseInputModule currentInputModule => m_EventSystem != null ? m_EventSystem.currentInputModule : null;
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        GameObject m_PointerPress;
        public GameObject pointerPress { get => m_PointerPress; set { if (m_PointerPress != value) { lastPress = m_PointerPress; m_PointerPress = value; } } }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null;
        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() { this = default; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    // Calls a handler interface on the enabled components of a GameObject (or its nearest handling ancestor).
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is T t) return t;
            throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
        }
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy) return list;
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        /// <summary>
        /// Process has an empty virtual body here, while Unity declares it abstract. This stub's
        /// EventSystem also has no Update, so nothing here calls Process each frame, as Unity's
        /// EventSystem does for its current module.
        /// </summary>
        public virtual void Process() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set { s_Systems.Remove(value); if (value != null) s_Systems.Insert(0, value); }
        }
        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        GameObject m_CurrentSelected;
        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting { get; private set; }
        /// <summary>
        /// This stub returns the first BaseInputModule component on the object, enabled or not.
        /// Unity picks, among the system's active modules, one whose ShouldActivateModule holds.
        /// </summary>
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
        /// <summary>
        /// This is fixed at true in this stub, while Unity's EventSystem follows application focus.
        /// </summary>
        public bool isFocused => true;

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            alreadySelecting = true;
            if (selected != m_CurrentSelected)
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            alreadySelecting = false;
        }

        // Every enabled raycaster, nearest first (sort order, then depth, then distance).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.all.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            // When raycasters differ, Unity's comparer also orders by event camera depth,
            // renderOrderPriority, sortingLayer and index. This stub uses only sortOrderPriority,
            // sortingOrder, depth and distance, so ties that Unity would break can end up in
            // either order.
            raycastResults.Sort((a, b) =>
            {
                int c = (b.module != null ? b.module.sortOrderPriority : 0).CompareTo(a.module != null ? a.module.sortOrderPriority : 0);
                if (c != 0) return c;
                c = b.sortingOrder.CompareTo(a.sortingOrder);
                if (c != 0) return c;
                c = b.depth.CompareTo(a.depth);
                return c != 0 ? c : a.distance.CompareTo(b.distance);
            });
        }

        // Pointer -1 (or any id without a touch) is the mouse; other ids are touches by fingerId.
        static Vector2 PointerPosition(int pointerId)
        {
            for (int i = 0; i < Input.touchCount; i++)
                if (Input.GetTouch(i).fingerId == pointerId) return Input.GetTouch(i).position;
            return Input.mousePosition;
        }
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// This stub casts a fresh ray at the live mouse or touch position. Unity instead asks the
        /// current input module about the pointer data kept from its last processing.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 pos = PointerPosition(pointerId);
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { pointerId = pointerId, position = pos }, results);
            return results.Count > 0;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        protected override void OnEnable() { base.OnEnable(); if (!all.Contains(this)) all.Add(this); }
        protected override void OnDisable() { all.Remove(this); base.OnDisable(); }
    }
}
