/*
 * Declares an empty marker component with no fields or behaviour.
 */
using UnityEngine;

public class NoOutline : MonoBehaviour
{
}
