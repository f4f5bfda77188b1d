/*
 * Adds no members and exists as a singleton type reachable through SingleMonoBehaviour's static
 * instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MobileWorldSpace : SingleMonoBehaviour<MobileWorldSpace>
{
}
