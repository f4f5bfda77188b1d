/*
 * Spins a subject transform about one axis. It follows touch or mouse drags that begin with a
 * pointer-down on this object, and otherwise turns slowly on its own. A pointer-down sets
 * updating. Each Update then either applies idle rotation in the last stored direction, or rotates
 * by the pointer distance moved since the previous frame while a touch or the left mouse button is
 * held. Rotation is applied only when the movement lies mostly along the direction that drives the
 * chosen axis.
 */
using UnityEngine;
using UnityEngine.EventSystems;

sealed class UISpinModel : MonoBehaviour, IPointerDownHandler {
    [SerializeField] Components _components;
    [SerializeField] Data _data;

    void Awake() {
        // Captured in Awake so a later OnEnable can restore it.
        _data.initialRotation = _components.subjectTransform.rotation;
    }

    void OnEnable() {
        // Resets the idle direction to rightward. For axis X its dot with up is 0, so there is no
        // idle spin until a drag stores a new direction.
        _data.deltaDirection = Vector2.right;
        if (_data.resetRotationOnEnable) {
            _components.subjectTransform.rotation = _data.initialRotation;
        }
    }

    void Update() {
        UpdateTouch();
    }

    public void OnPointerDown(PointerEventData eventData) {
        _data.updating = true;
    }

    void UpdateTouch() {
        if (_components.subjectTransform == null) return;
        if (!_data.updating) {
            UpdateIdleRotation();
            return;
        } 
        // Releasing ends the drag and clears deltaPosition, so the next drag's first frame only
        // records a position.
        _data.updating = Input.touchCount > 0 || Input.GetMouseButton(0);
        if (!_data.updating) {
            _data.deltaPosition = Vector2.zero;
            return;
        }
        var position = Input.touchCount > 0
            ? Input.touches[0].position
            : (Vector2) Input.mousePosition;

        if (_data.deltaPosition != Vector2.zero) {
            // Scales to a 1920-pixel-wide reference. On a 960-pixel screen, a 100-pixel drag with
            // rotationScale 0.1 turns 100 × 0.1 × 0.5 = 5°.
            var calibration = Screen.width / 1920f;
            var deltaRotation = Vector2.Distance(_data.deltaPosition, position) * (_data.rotationScale * calibration);
            var deltaDirection = (position - _data.deltaPosition).normalized;
            if (_data.axis == Data.Axis.X && deltaDirection.x != 0 || _data.axis == Data.Axis.Y && deltaDirection.y != 0) {
                _data.deltaDirection = deltaDirection;
            }
            Rotate(deltaRotation, deltaDirection);
        }
        _data.deltaPosition = position;
    }

    void UpdateIdleRotation() {
       Rotate(_data.idleRotationScale * Time.deltaTime, _data.deltaDirection);
    }

    void Rotate(float value, Vector2 direction) {
        var rotateX = _data.axis == Data.Axis.X;
        var delta = Vector2.Dot(direction, rotateX ? Vector2.up : Vector2.right);
        // A threshold of 0.8 accepts movement within about 37° of the driving direction; diagonal
        // drags outside it rotate nothing. Positive movement turns in the negative direction.
        if (Mathf.Abs(delta) > 0.8f) {
            value *= (delta > 0 ? -1 : 1);
            _components.subjectTransform.transform.rotation *= Quaternion.Euler((rotateX ? Vector3.right : Vector3.up) * value);
        }
    }

    internal void SetSubject(Transform value) => _components.subjectTransform = value;
 
    [System.Serializable]
    class Components {
        [SerializeField] internal Transform subjectTransform;
    }

    [System.Serializable]
    class Data {
        [SerializeField] internal float rotationScale = 0.1f;
        [SerializeField] internal float idleRotationScale = 1;
        [SerializeField] internal bool resetRotationOnEnable;
        [SerializeField] internal Axis axis;
        internal Vector2 deltaPosition;
        internal Vector2 deltaDirection;
        internal Quaternion initialRotation;
        internal bool updating;

        /// <summary>
        /// Y is the first member, so an unset axis defaults to Y.
        /// </summary>
        internal enum Axis {
            Y,
            X
        }
    }
}
