/*
 * Sets the object's local rotation once on Start, from u.Quat.RandomRotation90.
 */
using UnityEngine;

public class RandomRotationOnStart : MonoBehaviour
{
    void Start()
    {
        transform.localRotation = u.Quat.RandomRotation90();
    }
}
