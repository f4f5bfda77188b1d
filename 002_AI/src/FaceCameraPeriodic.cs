/*
 * Once a second, while the game stays in the early menus, snaps the object's yaw to the camera's
 * yaw if they differ by more than 30 degrees. Leaving that state ends the loop until the next
 * OnEnable.
 */
using System.Collections;
using UnityEngine;

public class FaceCameraPeriodic : MonoBehaviour
{
	private void OnEnable()
	{
		StartCoroutine(AlignWithCamera());
	}

	private IEnumerator AlignWithCamera()
	{
		while (true)
		{
			yield return UGen.waitFor1Second;
			if (GameStateManager.gameState != GameState.earlyMenus)
			{
				break;
			}
			float y = SingleMonoBehaviour<CameraManager>.instance.transform.rotation.eulerAngles.y;
			float y2 = base.transform.rotation.eulerAngles.y;
			if (Mathf.Abs(u.uMath.DeltaAngle(y, y2)) > 30f)
			{
				base.transform.rotation = Quaternion.Euler(0f, y, 0f);
			}
		}
	}
}
