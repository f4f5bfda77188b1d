using UnityEngine;

/// <summary>
/// Draws a top-down radar near the camera: a fixed centre dot, then one dot per bullet, bot and
/// other player inside Config.incomingBotRange on the horizontal plane.
/// </summary>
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
		Vector3 vector = position - myC;
		Vector3 a = new Vector3(vector.x, 0f, vector.z);
		if (a.magnitude > Config.incomingBotRange)
		{
			return;
		}
		// Rotates the offset into camera-relative space and scales it so 64 world units map to
		// radius 1, e.g. a target 32 units ahead gives 0.5 before clamping.
		Vector3 vector2 = (myRInverse * a) * 0.015625f;
		float magnitude = vector2.magnitude;
		// Clamps to the unit disc so far targets sit on the rim instead of leaving the radar.
		if (magnitude > 1f)
		{
			vector2 *= 1f / magnitude;
		}
		vector2 *= 0.5f;
		// Moves forward distance onto screen-up, since the radar is drawn as a flat disc facing
		// the camera.
		vector2.y = vector2.z;
		vector2.z = 0f;
		Matrix4x4 matrix = default(Matrix4x4);
		// Bullets are drawn slightly larger (0.0375) than characters (0.03125).
		matrix.SetTRS(tr.TransformPoint(vector2 + center), Quaternion.identity, ((!isBullet) ? 0.03125f : 0.0375f) * Vector3.one);
		Graphics.DrawMesh(indicatorMesh, matrix, material, 5, null, 0, null, false, false);
	}

	private void LateUpdate()
	{
		if (!Config.forceEnableIncomingIndicator || !RecordingTools.showHud || !PlayerCharacter.localInstance)
		{
			return;
		}
		float num = (float)Screen.height / (float)Screen.width;
		float num2 = 16f / 9f * num;
		float clipX = 16f / 9f;
		float clipY = num2;
		bool isVr = false;
		Transform transform = SingleMonoBehaviour<CameraManager>.instance.transform;
		Vector3 forward = transform.forward;
		// Half the yaw angle, negated, builds the inverse yaw quaternion directly (sin/cos of
		// half-angle about Y).
		float num3 = Mathf.Atan2(forward.x, forward.z) * -0.5f;
		Quaternion myRInverse = new Quaternion(0f, Mathf.Sin(num3), 0f, Mathf.Cos(num3));
		forward.y = 0f;
		forward.Normalize();
		Vector3 position = PlayerCharacter.localInstance.transform.position;
		Matrix4x4 matrix = default(Matrix4x4);
		matrix.SetTRS(transform.TransformPoint(center), Quaternion.identity, 0.0375f * Vector3.one);
		Graphics.DrawMesh(indicatorMesh, matrix, sameTeamIndicatorMaterial, 5, null, 0, null, false, false);
		foreach (GameObject findGameObjectsWithTag in GameObject.FindGameObjectsWithTag("Bullet"))
		{
			// clipY and clipX are passed swapped relative to Process's parameter order; Process
			// does not read them.
			Process(position, myRInverse, forward, transform, findGameObjectsWithTag, isVr, clipY, clipX, indicatorMaterial, true);
		}
		foreach (AI.AgentController allAi in AI.Core.AIManager.allAis)
		{
			Process(position, myRInverse, forward, transform, allAi.gameObject, isVr, clipY, clipX, botIndicatorMaterial, false);
		}
		if ((bool)PlayerCharacter.localInstance)
		{
			byte team = PlayerCharacter.localInstance.team;
			foreach (PlayerCharacter allPlayer in PlayerCharacter.allPlayers)
			{
				if (!(allPlayer == PlayerCharacter.localInstance))
				{
					Process(position, myRInverse, forward, transform, allPlayer.gameObject, isVr, clipY, clipX, (allPlayer.team == team) ? sameTeamIndicatorMaterial : botIndicatorMaterial, false);
				}
			}
		}
	}
}
