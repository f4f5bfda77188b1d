/*
 * Each frame turns the object so that its forward and up match the camera's. This keeps it
 * parallel to the view plane.
 */
using UnityEngine;

internal sealed class WUILookAtCamera : MonoBehaviour
{
    private void Update()
    {
        UpdateHorizonalBillboard();
    }

    private void UpdateHorizonalBillboard()
    {
        var cameraTransform = CameraManager.instance.transform;
        transform.LookAt(transform.position + cameraTransform.transform.rotation * Vector3.forward,
            cameraTransform.transform.rotation * Vector3.up);
    }
}
