/*
 * Keeps one background object in front of an NPC and turned to match the camera. Place shows it at
 * the data distance along the NPC's forward axis, and Update copies the camera rotation every
 * frame. Hide only raises onHide, leaving the hiding itself to its listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

sealed class NPCBackgroundFader : SingleMonoBehaviour<NPCBackgroundFader>
{
    [SerializeField] Components _components;
    
    [SerializeField] Data _data;

    [SerializeField] Events _events;

    protected override void Awake()
    {
        _components.background.SetActive(false);
        
        base.Awake();
    }

    internal void Place(NPCVoxel nPCVoxel)
    {
        _components.background.SetActive(true);
        
        // For example, distance 3 with the NPC at the origin facing +Z places it at (0, 0, 3).
        this.transform.position = nPCVoxel.transform.position + nPCVoxel.transform.forward * _data.distance;
    }

    internal void Hide()
    {
        _events.onHide.Invoke();
    }

    private void Update()
    {
        UpdateRotation();
    }

    private void UpdateRotation()
    {
        this.transform.rotation = CameraManager.instance.transform.rotation;
    }
    
    [Serializable] class Components
    {
        [SerializeField] internal GameObject background;
    }
    
    [Serializable] class Data
    {
        [SerializeField] internal float distance;
    }
    
    [Serializable] class Events
    {
        [SerializeField] internal UnityEvent onHide;
    }
}
