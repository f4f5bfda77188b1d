/*
 * Drives an on-screen arrow that is disabled in Awake and, while active, updates every LateUpdate.
 * It sits at a camera-relative offset, turns at a capped rate toward the current race goal
 * combined with a rotation offset, and pulses its scale along an animation curve that loops every
 * _duration seconds.
 */
using UnityEngine;

public class RaceDirectionalArrow : SingleMonoBehaviour<RaceDirectionalArrow>
{
    [SerializeField]
    private Vector3 _positionOffset;

    [SerializeField]
    private Vector3 _rotationOffset;

    [SerializeField]
    private float _rotationRate;

    private Vector3 _defaultScale;

    [SerializeField]
    private AnimationCurve _scaleOverLifetime;

    [SerializeField]
    private float _duration;

    private float _progress;

    protected override void Awake()
    {
        base.Awake();

        // The scale from the scene is kept as the base that the curve multiplies.
        _defaultScale = gameObject.transform.localScale;

        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        UpdatePosition();
        UpdateRotation();
        UpdateScale();
    }

    private void UpdatePosition()
    {
        if (CameraManager.camera == null) return;

        var cameraTransform = CameraManager.camera.transform;

        // The offset is rotated by the camera, so the arrow stays in the same place in view as the
        // camera turns.
        transform.position = (cameraTransform.position + (cameraTransform.rotation * _positionOffset));
    }

    private void UpdateRotation()
    {
        if (RaceGoalManager.instance.CurrentGoal == null) return;

        var targetRotation = Quaternion.LookRotation(transform.position - RaceGoalManager.instance.CurrentGoal.transform.position) * Quaternion.Euler(_rotationOffset);

        // The step cap is deltaTime * _rotationRate, so the rate is in degrees per second.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, (Time.deltaTime * _rotationRate));
    }

    private void UpdateScale()
    {
        _progress += Time.deltaTime;

        // Computed before the wrap below, so the frame that crosses the end can pass 1, for
        // example 1.05 with duration 2 and progress 2.1.
        var normalizedTime = (_progress / _duration);

        // Restart our progress
        if (_progress >= _duration)
        {
            _progress = 0;
        }

        var multiplier = _scaleOverLifetime.Evaluate(normalizedTime);

        transform.localScale = _defaultScale * multiplier;
    }
}
