/*
 * Keeps a world point that lies behind a fixed HUD screen position and raises one UnityEvent per
 * ForceFactorType when an effect element reports reaching it. CreateEffect queues the type while
 * the object is inactive, keeping one entry per type; otherwise it restarts a 0.6 second delayed
 * call to ShowEffect. OnEnable flushes the queue through ShowEffect after 0.1 seconds.
 * ForceFactorJuiceElement instances read targetPosition every frame and call EffectReachedPosition
 * on arrival, which is ignored while this object is inactive.
 */
using System.Collections.Generic;
using EvviNex.TRoutines;
using EvviNex.TRoutines.Internal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Handles the creation of Force Factor to travel from the city to the HUD.
/// </summary>
public class ForceFactorJuiceManager : SingleMonoBehaviourAuto<ForceFactorJuiceManager>
{
    [System.Serializable]
    private class Dynamics
    {
        [SerializeField] internal Vector2 screenPosition;
        /// <summary>
        /// Only the y component is read, to scale screenPosition.y to the current screen height.
        /// </summary>
        [SerializeField] internal Vector2 referenceResolution;
    } 
    [System.Serializable]
    private class Prefabs
    {
        [SerializeField] internal ForceFactorJuiceElement playJuiceElement;
        [SerializeField] internal ForceFactorJuiceElement citizenJuiceElement;
        [SerializeField] internal ForceFactorJuiceElement buildJuiceElement;
    }
    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onPlayEffectReachedTarget;
        [SerializeField] internal UnityEvent onBuildEffectReachedTarget;
        [SerializeField] internal UnityEvent onCitizenEffectReachedTarget;
    }
    
    [SerializeField] private Dynamics _dynamics;

    [SerializeField] private Prefabs _prefabs;
    [SerializeField] private Events _events;

    /// <summary>
    /// World point the juice elements fly to; UpdateWorldPosition sets it and OnDrawGizmos marks
    /// it.
    /// </summary>
    internal Vector3 targetPosition;
    private float _lastPlayEffectShownAt;
    private float _lastCitizenEffectShownAt;
    private float _lastBuildEffectShownAt;
    
    /// <summary>
    /// Types requested while inactive, without duplicates, kept in the order they were first
    /// requested.
    /// </summary>
    private List<ForceFactorType> queue = new();
    
    /// <summary>
    /// Single handle for CreateEffectDelayed, passed to Restart on each active CreateEffect call.
    /// </summary>
    private TRoutine createEffectDelayed = TRoutine.Null;

    private void OnEnable()
    {
        // Starting the flush here means types queued while disabled are shown shortly after the
        // object is enabled again.
        StartCoroutine(DequeueAllDelayed());
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.black;
        Gizmos.DrawSphere(targetPosition, 0.3f);
    }

    private void UpdateWorldPosition()
    {
        // Without a camera or a local player, targetPosition keeps its previous value.
        if (CameraManager.camera != null && PlayerCharacter.localInstance != null)
        {
            Vector2 scaledTargetPosition = _dynamics.screenPosition;
            // Only y is scaled. With a referenceResolution.y of 1080 and a 2160 pixel screen, a y
            // of 100 becomes 200, while x stays in raw pixels.
            scaledTargetPosition.y *= Screen.height / _dynamics.referenceResolution.y;
            Ray ray = CameraManager.instance.ScreenPointToRay(scaledTargetPosition);
            // The point is placed along the ray at the camera-to-player distance, so it sits about
            // as far from the camera as the player does.
            float perceivedDistance =
                Vector3.Distance(PlayerCharacter.localInstance.transform.position, CameraManager.camera.transform.position);
            targetPosition = ray.origin + perceivedDistance * ray.direction;
        }
    }

    private System.Collections.IEnumerator DequeueAllDelayed()
    {
        yield return new WaitForSeconds(0.1f);

        // If the object was disabled during the wait, the queue is kept for the next OnEnable.
        if (!gameObject.activeInHierarchy)
        {
            yield break;
        }
        
        foreach (ForceFactorType forceFactorCategory in queue)
        {
            ShowEffect(forceFactorCategory);
        }
        
        // Cleared after the loop rather than inside it, because changing a List while a foreach
        // walks it throws.
        queue.Clear();
    }

    internal void CreateEffect(ForceFactorType forceFactorType)
    {
        // Coroutines can't be started on an inactive object, so the type is queued instead.
        if (!gameObject.activeInHierarchy)
        {
            if (!queue.Contains(forceFactorType))
            {
                queue.Add(forceFactorType);
            }
            return;
        }
        createEffectDelayed.Restart(this, CreateEffectDelayed(forceFactorType)).ExecuteWhileEnabled();
    }

    private System.Collections.IEnumerator CreateEffectDelayed(ForceFactorType forceFactorType)
    {
        yield return new WaitForSeconds(0.6f);
        ShowEffect(forceFactorType);
    }

    private void ShowEffect(ForceFactorType forceFactorType)
    {
    }

    /// <summary>
    /// Returns the prefab for the type, or null for any other value.
    /// </summary>
    internal ForceFactorJuiceElement GetElementByType(ForceFactorType forceFactorType)
    {
        switch (forceFactorType)
        {
            case ForceFactorType.Build:
                return _prefabs.buildJuiceElement;
            case ForceFactorType.Play:
                return _prefabs.playJuiceElement;
            case ForceFactorType.Citizen:
                return _prefabs.citizenJuiceElement;
        }
        return null;
    }

    internal void EffectReachedPosition(ForceFactorType forceFactorType)
    {
        // Arrivals while inactive are dropped, not queued.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        switch (forceFactorType)
        {
            case ForceFactorType.Build:
                _events.onBuildEffectReachedTarget.Invoke();
                break;
            case ForceFactorType.Play:
                _events.onPlayEffectReachedTarget.Invoke();
                break;
            case ForceFactorType.Citizen:
                _events.onCitizenEffectReachedTarget.Invoke();
                break;
        }
    }
}
