/*
 * One portrait slot in the race place list. Set shows the given sprite, or the fallback when it is
 * null, and raises onPlaceChanged only when the sprite differs; Clear restores the fallback
 * without raising the event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal sealed class RacePlaceListItem : MonoBehaviour
{
    [SerializeField] private Components _components;
    [SerializeField] private Data _data = new Data();
    [SerializeField] private Events _events;

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal Image image;

        internal RacePlaceList placeList;
    }

    [System.Serializable]
    private class Data
    {
        [SerializeField] internal Sprite fallbackImage;
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onPlaceChanged;
    }

    internal void Set(RacePlaceList placeList, Sprite image, bool isLocalPlayer)
    {
        // Compares against the raw argument, so a null image while the fallback is showing still
        // counts as a change and fires the event again.
        if (_components.image.sprite != image)
        {
            _components.image.sprite = image == null ? _data.fallbackImage : image;
            _events.onPlaceChanged.Invoke();
        }
    }

    internal void Clear()
    {
        _components.image.sprite = _data.fallbackImage;
    }
}
