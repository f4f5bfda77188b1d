/*
 * Billboards the object every LateUpdate, upright or flat depending on yIsUp.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	public bool yIsUp;

	private void LateUpdate()
	{
		base.transform.rotation = (yIsUp ? u.Geometry.FaceCameraYUp(base.transform.position) : u.Geometry.FaceCameraFlat());
	}
}
