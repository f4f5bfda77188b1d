/*
 * One bar of a track graph; it remembers its sample so that touching it shows that value in the
 * track's text.
 */
using UnityEngine;
public class ValueDisplayAdminToolTrackValue : MonoBehaviour
{
    private ValueDisplayAdminToolTrack _track;
    private float _value;
    [SerializeField] private RectTransform _heightRectTransform;
    [SerializeField] private float _minimumHeightValue;
    internal void SetParent(ValueDisplayAdminToolTrack track)
    {
        _track = track;
    }
    internal void SetValue(float value)
    {
        _value = value;
    }
    internal void SetHeight(float ratio)
    {
        Vector2 size = _heightRectTransform.sizeDelta;
        // Mathf.Lerp clamps the ratio to 0..1: with a minimum of 4 and a full height of 100, a
        // ratio of 0.5 gives 52.
        size.y = Mathf.Lerp(_minimumHeightValue, ((RectTransform)transform).sizeDelta.y, ratio);
        _heightRectTransform.sizeDelta = size;
    }
    public void UE_Touch()
    {
        if (_track != null)
        {
            _track.ShowValue(_value);
        }
    }
}
