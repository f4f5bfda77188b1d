/*
 * While enabled, sets the parent canvas's world camera to this fov and restores the saved value
 * when disabled. After restoring, it finds an FOVToggle in the scene and reapplies that one's fov.
 */
using EvviNex;
using UnityEngine;

public class FOVToggle : MonoBehaviour
{
    private Canvas canvas;
    public Canvas Canvas => this.GetComponentInParentIfNull(ref canvas);

    public float fov = 10;

    private float _storedCanvasCameraFieldOfView = 1;

    protected virtual void OnEnable()
    {
        if(Canvas == null)
        {
            return;
        }

        // Saving before overwriting lets OnDisable put the camera's own value back.
        _storedCanvasCameraFieldOfView = Canvas.worldCamera.fieldOfView;
        Canvas.worldCamera.fieldOfView = fov;
    }

    internal void SetFieldOfView()
    {
        Canvas.worldCamera.fieldOfView = fov;
    }

    protected virtual void OnDisable()
    {
        if(Canvas != null)
        {
            Canvas.worldCamera.fieldOfView = _storedCanvasCameraFieldOfView;
        }
        SafeDisable();
    }

    private void SafeDisable()
    {
        var toggle = FindObjectOfType<FOVToggle>();
        if(toggle != null)
        {
            toggle.SetFieldOfView();
        }
    }
}
