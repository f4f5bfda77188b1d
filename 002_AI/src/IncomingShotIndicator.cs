/*
 * Draws a small top-down radar beside the view each frame. A marker at a fixed camera-local point
 * stands for the local player, and each nearby bullet, bot and other player gets a marker around
 * it, placed by its ground-plane offset and turned to the camera's heading. LateUpdate builds the
 * heading rotation once, and Process maps each object to a radar spot and issues a one-frame
 * DrawMesh on layer 5.
 */
using UnityEngine;

public class IncomingShotIndicator : MonoBehaviour
{
	[SerializeField]
	private Mesh indicatorMesh;

	[SerializeField]
	private Material indicatorMaterial;

	[SerializeField]
	private Material botIndicatorMaterial;
        
	[SerializeField]
	private Material sameTeamIndicatorMaterial;

	private static readonly Vector3 center = new Vector3(-2f, -1.25f, 3f);

	private void Process(Vector3 myC, Quaternion myRInverse, Vector3 forward, Transform tr,
        GameObject other, bool isVr, float clipX, float clipY, Material material, bool isBullet)
	{
		Vector3 position = other.transform.position;
		Vector3 offset = position - myC;
		Vector3 flatOffset = new Vector3(offset.x, 0f, offset.z);
		// Height is ignored, so range is measured on the ground plane only.
		if (flatOffset.magnitude > Config.incomingBotRange)
		{
			return;
		}
		// Scaling by 1/64, clamping to length 1 and then halving gives a radar radius of 0.5. An
		// object 32 units straight ahead maps to (0, 0, 0.5), then 0.25; one 128 units ahead
		// clamps to 1 and ends on the 0.5 rim.
		Vector3 radarPosition = (myRInverse * flatOffset) * 0.015625f;
		float magnitude = radarPosition.magnitude;
		if (magnitude > 1f)
		{
			radarPosition *= 1f / magnitude;
		}
		radarPosition *= 0.5f;
		// Ground-plane depth becomes the vertical axis, so "ahead" is drawn above the center
		// marker.
		radarPosition.y = radarPosition.z;
		radarPosition.z = 0f;
		Matrix4x4 matrix = default(Matrix4x4);
		matrix.SetTRS(tr.TransformPoint(radarPosition + center), Quaternion.identity, ((!isBullet) ? 0.03125f : 0.0375f) * Vector3.one);
		Graphics.DrawMesh(indicatorMesh, matrix, material, 5, null, 0, null, false, false);
	}

	private void LateUpdate()
	{
		if (!Config.forceEnableIncomingIndicator || !RecordingTools.showHud || !PlayerCharacter.localInstance)
		{
			return;
		}
		float heightOverWidth = (float)Screen.height / (float)Screen.width;
		float clipX = 16f / 9f;
		float clipY = 16f / 9f * heightOverWidth;
		bool isVr = false;
		Transform cameraTransform = SingleMonoBehaviour<CameraManager>.instance.transform;
		Vector3 forward = cameraTransform.forward;
		// A quaternion with y = sin(h) and w = cos(h) rotates by 2h about Y, so h = -yaw/2 undoes
		// the camera's heading.
		float negatedHalfYaw = Mathf.Atan2(forward.x, forward.z) * -0.5f;
		Quaternion myRInverse = new Quaternion(0f, Mathf.Sin(negatedHalfYaw), 0f, Mathf.Cos(negatedHalfYaw));
		forward.y = 0f;
		forward.Normalize();
		Vector3 position = PlayerCharacter.localInstance.transform.position;
		Matrix4x4 matrix = default(Matrix4x4);
		matrix.SetTRS(cameraTransform.TransformPoint(center), Quaternion.identity, 0.0375f * Vector3.one);
		Graphics.DrawMesh(indicatorMesh, matrix, sameTeamIndicatorMaterial, 5, null, 0, null, false, false);
		foreach (GameObject bullet in GameObject.FindGameObjectsWithTag("Bullet"))
		{
			Process(position, myRInverse, forward, cameraTransform, bullet, isVr, clipY, clipX, indicatorMaterial, true);
		}
		foreach (AI.AgentController agent in AI.Core.AIManager.allAis)
		{
			Process(position, myRInverse, forward, cameraTransform, agent.gameObject, isVr, clipY, clipX, botIndicatorMaterial, false);
		}
		if (PlayerCharacter.localInstance)
		{
			byte team = PlayerCharacter.localInstance.team;
			foreach (PlayerCharacter player in PlayerCharacter.allPlayers)
			{
				// The local player is skipped because the center marker already stands for it;
				// other players use the same-team material only when their team matches.
				if (!(player == PlayerCharacter.localInstance))
				{
					Process(position, myRInverse, forward, cameraTransform, player.gameObject, isVr, clipY, clipX, (player.team == team) ? sameTeamIndicatorMaterial : botIndicatorMaterial, false);
				}
			}
		}
	}
}
