/*
 * Empty marker component; NVRPlayer looks it up among its children when no head is assigned.
 */
using UnityEngine;

namespace NewtonVR
{
	public class NVRHead : MonoBehaviour
	{
	}
}
