/*
 * Drifts a set of UI layers back and forth to make a parallax backdrop. Awake picks a random
 * direction and duration and records each layer's resting position. Each frame, Update checks
 * whether the current pass has ended, lets a held pointer steer the direction, and then moves
 * every layer by a 0–1 ratio of time through the pass. A forward pass is followed by an inverted
 * pass that runs the ratio back toward 0, and only then is a new direction chosen.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ParallaxScreen : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private Vector2 _changeDirectionTimeRange;

    private Vector2 _direction;
    private float _duration;
    private float _changeDirectionTime;
    private bool _directionInverted;
    private bool _touching;
    private Vector2 _touchPosition;
    private Vector2 _deltaTouchPoisition;

    [Range(0.0f, 1f)]
    [SerializeField]
    private float _randomDirectionClamp;
    [SerializeField]
    private float _touchRedirectionSpeed;


    [SerializeField]
    private Layer[] _layers;
    [SerializeField]
    private float _globalMovementScale = 1f;

    /// <summary>
    /// Time at which the current pass ends.
    /// </summary>
    private float _durationTime
    {
        get { return _changeDirectionTime + _duration; }
    }

    private void Awake()
    {
        ChangeDirection();
        GetStartingPositions();
    }

    private void Update()
    {
        UpdateBaseDirection();
        UpdateTouchDisplacement();
        UpdateParallax();
    }

    public void OnPointerDown( PointerEventData eventData )
    {
        _touching = true;
    }

    public void OnPointerUp( PointerEventData eventData )
    {
        _touching = false;
    }

    private void GetStartingPositions()
    {
        foreach ( Layer layer in _layers )
        {
            layer.startingAnchoredPosition = layer.rectTransform.anchoredPosition;
        }
    }

    private void UpdateBaseDirection()
    {
        // The first expiry only flips to the return pass. The next expiry flips back and calls
        // ChangeDirection, which replaces the duration and start time that InvertDirection set.
        if (Time.time >= _durationTime)
        {
            InvertDirection();
            if ( !_directionInverted )
            {
                ChangeDirection();
            }
        }
    }

    private void UpdateTouchDisplacement()
    {
        if ( _touching )
        {
            _touchPosition = Input.mousePosition;
            // Eases the direction toward the pointer's movement since the last frame. While the
            // pointer is held still, the delta normalizes to zero, so the direction shrinks toward
            // zero.
            _direction = Vector2.Lerp( _direction, ( _touchPosition - _deltaTouchPoisition ).normalized, Time.deltaTime * _touchRedirectionSpeed);
            if ( _touchPosition != _deltaTouchPoisition )
            {
                _deltaTouchPoisition = _touchPosition;
            }
        }
    }

    private void UpdateParallax()
    {
        // UpdateBaseDirection runs first and restarts the pass once time reaches its end, so the
        // ratio stays below 1 here. Example: with duration 4, one second in gives 0.25, or 0.75 on
        // an inverted pass.
        float ratio = (Time.time - _changeDirectionTime) / _duration;
        ratio = _directionInverted ? 1f - ratio : ratio;

        foreach ( Layer layer in _layers )
        {
            ParallaxLayer( layer, ratio );
        }
    }

    private void ParallaxLayer(Layer layer, float ratio)
    {
        float movementDistance = layer.distance * layer.movementScaleOverDistance.Evaluate( ratio ) * _globalMovementScale;
        Vector2 movementAngleAsDirection = new Vector2(Mathf.Cos(layer.movementAngle), Mathf.Sin(layer.movementAngle));
        // A shift of 0 follows the shared direction, and a shift of 1 keeps the layer's fixed
        // angle, given in radians.
        movementAngleAsDirection = Vector2.Lerp( _direction, movementAngleAsDirection, layer.movementAngleToDirectionShift);
        // Blends from the resting position toward direction times distance, which is an absolute
        // anchored position and not an offset from the start.
        layer.rectTransform.anchoredPosition = Vector2.Lerp( layer.startingAnchoredPosition, movementAngleAsDirection * movementDistance, ratio );
    }
    
    private void ChangeDirection()
    {
        _direction = UnityEngine.Random.insideUnitCircle;
        // Pulls the random direction toward the horizontal side opposite the sign of x, so x = 0.3
        // is pulled toward left. A clamp of 1 gives pure left or right.
        _direction = Vector2.Lerp( _direction, _direction.x > 0f ? Vector2.left : Vector2.right, _randomDirectionClamp );
        _duration = UnityEngine.Random.Range( _changeDirectionTimeRange.x, _changeDirectionTimeRange.y );
        _changeDirectionTime = Time.time;
    }

    private void InvertDirection()
    {
        _directionInverted = !_directionInverted;
        _duration = UnityEngine.Random.Range( _changeDirectionTimeRange.x, _changeDirectionTimeRange.y );
        _changeDirectionTime = Time.time;
    }

    [Serializable]
    private class Layer
    {
        [SerializeField]
        [Space(15)]
        internal RectTransform rectTransform;
        [SerializeField]
        internal AnimationCurve movementScaleOverDistance;
        [SerializeField]
        internal float distance;
        [SerializeField]
        [Range(0.0f, 6.28318f)]
        internal float movementAngle;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        internal float movementAngleToDirectionShift = .5f;
        internal Vector2 startingAnchoredPosition;
    }
}
