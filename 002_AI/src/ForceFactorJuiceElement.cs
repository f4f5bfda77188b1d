/*
 * Moves one effect element from a spawn point to ForceFactorJuiceManager.targetPosition. Place
 * stores the start point and begins the move. Each Update then advances progress by movementScale
 * per second up to 1, lerping from the stored start toward the target, which is read fresh every
 * frame. On arrival the element stops particle emission, reports its ForceFactorType to the
 * manager and schedules its own destruction five seconds later.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Handles the movement of a single Force Factor 'juice' instance. This object travels from camera to a UI element  to
/// gift the player a Force Factor point.
/// </summary>
public class ForceFactorJuiceElement : MonoBehaviour
{
    [System.Serializable]
    private class Dynamics
    {
        [SerializeField] internal Vector3 creationOffset;
        /// <summary>
        /// Progress gained per second; at 0.5 the trip takes two seconds.
        /// </summary>
        [SerializeField] internal float movementScale;

        internal float progress;
        /// <summary>
        /// False before Place and after arrival; in both states the element is snapped to the
        /// target every frame.
        /// </summary>
        internal bool progressing;
        
        [SerializeField] internal ParticleSystem particleSystem;
    }
    [System.Serializable]
    private class Data
    {
        internal ForceFactorType forceFactorCategory;
        internal Vector3 creationPosition;
    }

    [SerializeField] private Dynamics _dynamics;
    [SerializeField] private Data _data;

    private void Update()
    {
        UpdateMoveToTarget();
    }

    private void UpdateMoveToTarget()
    {
        if (!_dynamics.progressing)
        {
            transform.position = ForceFactorJuiceManager.instance.targetPosition;
            return;
        }
        _dynamics.progress += Time.deltaTime * _dynamics.movementScale;
        // Clamped so the lerp never overshoots and the equality check below can become true.
        _dynamics.progress = Mathf.Min(_dynamics.progress, 1);
        _dynamics.progressing = _dynamics.progress != 1;
        transform.position = Vector3.Lerp(
            _data.creationPosition, 
            ForceFactorJuiceManager.instance.targetPosition, _dynamics.progress);
        if (!_dynamics.progressing)
        {
            // Emission stops now, but the object lives five more seconds, so particles already
            // emitted stay visible until then.
            Destroy(gameObject, 5.0f);
            var emissionModule = _dynamics.particleSystem.emission;
            emissionModule.enabled = false;
            ForceFactorJuiceManager.instance.EffectReachedPosition(_data.forceFactorCategory);
        }
    }

    internal void Place(Vector3 value, ForceFactorType forceFactorCategory)
    {
        _dynamics.progressing = true;
            
        _data.forceFactorCategory = forceFactorCategory;
        // The offset is rotated by the element's own rotation, so it is applied in the element's
        // local frame.
        _data.creationPosition = value + transform.rotation * _dynamics.creationOffset;
        transform.position = _data.creationPosition;
    }
}
