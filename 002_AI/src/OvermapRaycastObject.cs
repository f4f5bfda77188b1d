/*
 * Attaches a lazily created UnityEvent to a sphere-collider object and fires it through
 * SendRaycastHitEvent when a raycast reports a hit. The collider is fetched on demand and cached.
 */
using UnityEngine;
using UnityEngine.Events;
using EvviNex;

[RequireComponent(typeof(SphereCollider))]
public class OvermapRaycastObject : MonoBehaviour
{
    public SphereCollider SphereCollider => this.GetComponentIfNull(ref sphereCollider);
    public UnityEvent OnRaycastHitColliderEvent
    {
        get
        {
            // Creating the event on first access gives subscribers an object to add listeners to.
            if (onRaycastHitColliderEvent == null)
            {
                onRaycastHitColliderEvent = new UnityEvent();
            }

            return onRaycastHitColliderEvent;
        }
    }

    private SphereCollider sphereCollider = default;
    private UnityEvent onRaycastHitColliderEvent = default;

    public void SendRaycastHitEvent()
    {
        onRaycastHitColliderEvent.SendEvent();   
    }
}
