/*
 * Extends ScrollRect so that releasing a drag picks the nearest child of content, glides the
 * normalized scroll position to it and then plays a short horizontal bounce of the content. Update
 * drives both phases. UpdateScrollTo moves toward _snapScrollToPosition until every enabled axis
 * arrives and then calls Bounce; UpdateSelectionSettle then animates the bounce from the drag's
 * stored velocity. ScrollTo is the shared entry point for drag release, adjacent stepping and
 * outside callers, and it reports the chosen child through onSelectionChanged and one of four
 * position events. Starting a new drag cancels both phases.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI.Generic.ScrollRects
{
    public class SnappableScrollRect : ScrollRect
    {
        #region FIELDS
        
        /// <summary>
        /// Evaluated over bounce progress from 0 to 1. Its value, multiplied by bounceScaler, the
        /// stored velocity scale and the direction sign, gives the horizontal offset.
        /// </summary>
        public AnimationCurve bounceSettleLifetime = AnimationCurve.Linear(0, 1, 1, 1);
        /// <summary>
        /// Measured in normalized scroll units per second, before scaling by
        /// snapScrollToScaleOverLifetime.
        /// </summary>
        public float snapScrollToSpeed = 1;
        public AnimationCurve snapScrollToScaleOverLifetime = AnimationCurve.Linear(0, 1, 1, 1);
        public float bounceSettleDuration = default;
        public float bounceScaler = default;
        public float velocityScaler = default;

        private RectTransform _snapScrollRectTransformTarget = default;
        private float _bounceSettleProgress = default;
        private bool _bouncing = default;
        private Vector3 _bounceBase = default;
        private bool _bounceRight = default;
        private float _bounceVelocityScale = default;
        private bool _snapScrollingTo = default;
        private Vector2 _snapScrollToPosition = default;

        #region BIND TARGETS
        
        [SerializeField] private UnityEvent _onFirstChildSelected = default;
        [SerializeField] private UnityEvent _onLastChildSelected = default;
        [SerializeField] private UnityEvent _onNonEndChildSelected = default;
        [SerializeField] private UnityEvent _onSingleObject = default;

        internal UnityAction<GameObject> onSelectionChanged = default;

        #endregion
        #endregion

        #region PROPERTIES
        
        /// <summary>
        /// Null when content has no children, and the first child until a target has been chosen.
        /// </summary>
        internal RectTransform FocalRectTransform
        {
            get
            {
                if(content.childCount == 0) return null;

                if(_snapScrollRectTransformTarget == null)
                    return (RectTransform) content.GetChild(0);

                return _snapScrollRectTransformTarget;
            }
        }

        #endregion

        #region UNITY CALLBACKS
        
        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            // Runs after base.OnEndDrag and reads the current velocity to choose the nearest
            // child. The velocity is then stored for the bounce that starts when the glide
            // finishes.
            SnapScrollToNearest();

            _bounceRight = velocity.x > 0;
            _bounceVelocityScale = velocity.magnitude * velocityScaler;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            _bouncing = false;
            // Cancels both the glide and the bounce so that neither fights the user's drag.
            HaltSnapScrolling();
        }

        private void Update()
        {
            // Order matters within a frame: when the glide arrives, Bounce is called and the
            // settle starts in this same Update.
            UpdateScrollTo();
            UpdateSelectionSettle();
        }

        #endregion
        
        #region FUNCTIONS

        #region UPDATES

        private void UpdateScrollTo()
        {
            if(!_snapScrollingTo) return;
            if(!vertical && !horizontal) return;

            // The target is converted to normalized positions by dividing by the content size: x
            // 200 in content 800 wide gives 0.5.
            float hPos = _snapScrollToPosition.x / content.sizeDelta.x;
            float vPos = _snapScrollToPosition.y / content.sizeDelta.y;

            // The average of the target-to-current ratios on both axes is used to look up the
            // speed scale. A NaN or infinite result, such as 0/0 on an axis sitting at 0, reads
            // the curve at 0.
            float ratio = hPos / horizontalNormalizedPosition;
            ratio += vPos / verticalNormalizedPosition;
            ratio /= 2;
            if(float.IsNaN(ratio)) ratio = 0;
            if(float.IsInfinity(ratio)) ratio = 0;

            float scale = snapScrollToScaleOverLifetime.Evaluate(ratio);
            
            if(horizontal)
                horizontalNormalizedPosition = Mathf.MoveTowards(horizontalNormalizedPosition, hPos, snapScrollToSpeed * scale * Time.deltaTime);
            if(vertical)
                verticalNormalizedPosition = Mathf.MoveTowards(verticalNormalizedPosition, vPos, snapScrollToSpeed * scale * Time.deltaTime);

            bool hSnapped = Mathf.Approximately(horizontalNormalizedPosition, hPos);
            bool vSnapped = Mathf.Approximately(verticalNormalizedPosition, vPos);

            // Keeps moving while any enabled axis has not arrived; disabled axes are ignored.
            _snapScrollingTo = !hSnapped && horizontal || !vSnapped && vertical;
            
            if(!_snapScrollingTo)
            {
                // Sets the exact target, removing the Approximately tolerance before Bounce
                // records its base position.
                if(horizontal) horizontalNormalizedPosition = hPos;
                if(vertical) verticalNormalizedPosition = vPos;

                Bounce();
            }
        }
        #endregion

        internal void SnapScrollToNearest()
        {
            Vector2 position = GetCurrentScrollPosition(); 
            _snapScrollRectTransformTarget = GetNearestRectTransformTo(position); 
            
            // onSelectionChanged is invoked here and again inside ScrollTo for the same object.
            onSelectionChanged.Invoke(_snapScrollRectTransformTarget.gameObject);
            ScrollTo(_snapScrollRectTransformTarget);
        }

        internal void HaltSnapScrolling()
        {
            _snapScrollingTo = false;
        }

        /// <summary>
        /// Steps one child forward or back from the current target, defaulting to the first child.
        /// At either end the clamp in GetSiblingAdjacentTo returns the same child, so the view
        /// rescrolls in place.
        /// </summary>
        public void UE_ScrollAdjacent(bool forward)
        {
            if(_snapScrollRectTransformTarget == null)
                _snapScrollRectTransformTarget = (RectTransform) content.transform.GetChild(0);
            if(_snapScrollRectTransformTarget == null) return;

            RectTransform adjacent = GetSiblingAdjacentTo(_snapScrollRectTransformTarget, forward);
            ScrollTo(adjacent);
        }
        
        private Vector2 GetCurrentScrollPosition()
        {
            // Normalized position times content size gives a point in content units, comparable
            // with the children's anchoredPosition.
            float x = content.sizeDelta.x * horizontalNormalizedPosition;
            float y = content.sizeDelta.y * verticalNormalizedPosition;
            return new Vector2(x, y);
        }

        internal void ScrollTo(RectTransform rectTransform)
        {
            if(rectTransform == null) return;
            // Nothing scrolls until some code assigns onSelectionChanged.
            if(onSelectionChanged == null) return;

            _snapScrollingTo = true;

            _snapScrollRectTransformTarget = rectTransform;

            onSelectionChanged.Invoke(_snapScrollRectTransformTarget.gameObject);
            
            _snapScrollToPosition = GetPositionOf(rectTransform);

            bool isLast = ((Transform) rectTransform).GetSiblingIndex() == content.childCount - 1;
            bool isFirst = ((Transform) rectTransform).GetSiblingIndex() == 0;

            // The checks run in order, so exactly one of the four events fires. A single child
            // raises only _onSingleObject, and the first-child check wins over the last-child one.
            if(content.childCount == 1)
            {
                _onSingleObject.Invoke();
                return;
            }

            if(isFirst)
            {
                _onFirstChildSelected.Invoke();
                return;
            }

            if(isLast)
            {
                _onLastChildSelected.Invoke();
                return;
            }
            
            _onNonEndChildSelected.Invoke();
        }
        
        private Vector2 GetPositionOf(RectTransform rectTransform)
        {
            // Reads _snapScrollRectTransformTarget, which ScrollTo sets to the argument just
            // before calling. The result is the anchored position minus half the size, so (300, 0)
            // with size (200, 100) gives (200, -50).
            return _snapScrollRectTransformTarget.anchoredPosition - Vector2.Scale(_snapScrollRectTransformTarget.sizeDelta, Vector2.one * 0.5f);
        }

        private RectTransform GetNearestRectTransformTo(Vector2 position)
        {
            float minDistance = float.PositiveInfinity;
            RectTransform nearest = null;

            foreach(RectTransform r in content.transform)
            {
                Vector2 halfSizeDelta = Vector2.Scale(r.sizeDelta, Vector2.one * 0.5f);

                // Measures to the anchored position, or to the anchored position minus the full
                // size when velocity.x is negative. Ties keep the earlier child because the
                // comparison is strict.
                float distanceToSlot = Vector2.Distance(position, velocity.x < 0 ? r.anchoredPosition - r.sizeDelta : r.anchoredPosition); // NOTE: Hack thing as content position is currently not using pivot: r.pivot * r.sizeDelta
                if (distanceToSlot < minDistance)
                {
                    minDistance = distanceToSlot;
                    nearest = r;
                }
            }

            return nearest;
        }
        
        private RectTransform GetSiblingAdjacentTo(RectTransform rectTransform, bool forward = true)
        {
            int siblingIndex = rectTransform.GetSiblingIndex();
            siblingIndex += forward ? 1 : -1;
            // Clamped to the child range: stepping back from index 0 stays at 0.
            siblingIndex = Mathf.Clamp(siblingIndex, 0, content.transform.childCount - 1);

            return (RectTransform) content.transform.GetChild(siblingIndex);
        }

        private void UpdateSelectionSettle()
        {
            if(!_bouncing) return;
            
            // Counts down from bounceSettleDuration. One minus the remaining fraction runs the
            // curve from 0 to 1, so at half time the curve is read at 0.5.
            _bounceSettleProgress -= Time.deltaTime;

            Vector3 position = _bounceBase;
            position.x += bounceSettleLifetime.Evaluate(1 - (_bounceSettleProgress / bounceSettleDuration)) * bounceScaler * (_bounceRight ? 1 : -1) * _bounceVelocityScale;
            // Writes the world position, offset only on x from the base captured in Bounce.
            content.position = position;

            if(_bounceSettleProgress <= 0)
            {
                _bouncing = false;
            }
        }

        private void Bounce()
        {
            _bouncing = true;
            // Captured after UpdateScrollTo has set the exact target position, so the offset is
            // measured from the snapped spot.
            _bounceBase = content.position;
            _bounceSettleProgress = bounceSettleDuration;
        }

        #endregion
    }
}
