/*
 * Forces this object's world rotation to identity in LateUpdate, after each frame's Update calls.
 */
using UnityEngine;

public class PointUpwards : MonoBehaviour
{
    private void LateUpdate()
    {
        transform.rotation = Quaternion.identity;
    }
}
