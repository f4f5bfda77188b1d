/*
 * Pushes touching rigidbodies toward a target velocity along this voxel's forward axis, or along
 * the ramp direction. It pushes on the first contact and on every physics step of continued
 * contact.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class DashVoxel : VoxelData
{
	const float speed = 20f;
	const float kd = 12f;
	const float rGain = 0.5f;
	[SerializeField] public bool isRamp;
	private bool isEntering;

	private void ApplyForce(Collision collision)
	{
		Rigidbody rb = u.GizoStaticHelper.GetEffectiveRigidBody(collision);

		if (!rb)
		{
			return;
		}

		var gizmo = u.GizoStaticHelper.GetGizmo(rb);
		// Bodies whose gizmo has traction disabled get no push.
		if (gizmo && gizmo.isTractionDisabled) {
			return;
		}
		
		Vector3 dashDir = isRamp ? transform.TransformVector(PlayerCharacter.rampDirection) : transform.forward;

		Vector3 forcePoint = collision.contacts[0].point - rb.position;
		// Scales the offset by rGain 0.5, so the force acts halfway between the body's position
		// and the contact point.
		forcePoint *= rGain;

		Vector3 relativeVelocity = rb.GetRelativePointVelocity(forcePoint);
		Vector3 globalPosition = rb.position + forcePoint;
		// Acceleration is kd times the gap between speed*dashDir and that point's velocity. A
		// point at rest gets 12*20 = 240 along dashDir, and a point already moving at 20 along it
		// gets none.
		rb.AddForceAtPosition((speed * dashDir - relativeVelocity) * kd, globalPosition, ForceMode.Acceleration);
		
		if (isEntering)
		{
			MasterAudio.PlaySound3DAtVector3AndForget("dash", globalPosition);
		}
	}

	public override void OnCollisionEnter(Collision collision)
	{
		base.OnCollisionEnter(collision);
		// isEntering is true only around the first push, so only the first push plays the dash
		// sound.
		isEntering = true;
		ApplyForce(collision);
		isEntering = false;
	}

	private void OnCollisionStay(Collision collision)
	{
		ApplyForce(collision);
	}
}
