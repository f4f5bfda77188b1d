using UnityEngine;

/// <summary>For screen recordings: a marker drawn where the screen is touched or clicked, while display is on.</summary>
public class TouchIndicator : SingleMonoBehaviour<TouchIndicator>
{
    [SerializeField] private RectTransform marker;

    private bool display;

    public void Display(bool show)
    {
        display = show;
        if (marker != null) marker.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!display || marker == null) return;
        bool touching = Input.touchCount > 0 || Input.GetMouseButton(0);
        marker.gameObject.SetActive(touching);
        if (touching) marker.position = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
    }
}
