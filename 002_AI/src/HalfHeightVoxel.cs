/*
 * On entering destruction state, each non-trigger box collider on this voxel is resized into a
 * 0.75-unit slab. The 3x3 water and poison types get a 6x6 footprint, and all other types get a
 * 2-unit cell with the thin axis chosen from the rotation.
 */
using UnityEngine;

public class HalfHeightVoxel : VoxelData
{
	public override void ModeChanged( GameState priorState )
	{
		base.ModeChanged( priorState );
		if ( GameStateManager.isStateDestruction )
		{
			if(voxelType == VoxelType.waterH3x3 || voxelType == VoxelType.poisonH3x3)
				SetupHalfHeightColliders3x3();
			else
				SetupHalfHeightColliders();
		}
	}

	protected virtual void SetupHalfHeightColliders()
	{
		BoxCollider[] colliders = GetComponents<BoxCollider>();
		// This assumes colliders are defined the same as "whole" colliders
		for( int i = 0, count = colliders.Length; i < count; i++ )
		{
			BoxCollider collider = colliders[ i ];
			if(!collider.isTrigger)
			{
				Vector3 center = collider.center;
				// The size is reset to a 2-unit cube, then one axis is cut to 0.75 and the center
				// shifted 0.625 along it. A center y of 0 becomes -0.625, giving a slab from -1.0
				// to -0.25.
				Vector3 size = new Vector3( 2, 2, 2 );
		
				// y at half-height
				if( u.Quat.Y( transform.rotation ).y > 0.5f )
				{
					// The first test whose value passes +0.5 or -0.5 picks the axis and direction.
					// If none passes, the collider stays a full 2-unit cube at its old center.
					center.y -= 0.625f;
					size.y = 0.75f;
				}
				else if( u.Quat.Y( transform.rotation ).y < -0.5f )
				{
					center.y += 0.625f;
					size.y = 0.75f;
				}
				// x at half-height
				else if( u.Quat.X( transform.rotation ).y > 0.5f )
				{
					center.x -= 0.625f;
					size.x = 0.75f;
				}
				else if( u.Quat.X( transform.rotation ).y < -0.5f )
				{
					center.x += 0.625f;
					size.x = 0.75f;
				}
				// z at half-height
				else if( u.Quat.Z( transform.rotation ).y > 0.5f )
				{
					center.z -= 0.625f;
					size.z = 0.75f;
				}
				else if( u.Quat.Z( transform.rotation ).y < -0.5f )
				{
					center.z += 0.625f;
					size.z = 0.75f;
				}

				collider.center = center;
				collider.size = size;
			}
		}
	}

	protected virtual void SetupHalfHeightColliders3x3()
	{
		BoxCollider[] colliders = GetComponents<BoxCollider>();
		// This assumes colliders are defined the same as "whole" colliders
		for( int i = 0, count = colliders.Length; i < count; i++ )
		{
			BoxCollider collider = colliders[ i ];
			if(!collider.isTrigger)
			{
				Vector3 center = collider.center;
				// The 3x3 slab has a fixed size, so only its vertical placement depends on
				// rotation.
				Vector3 size = new Vector3( 6, 0.75f, 6 );
		
				//y at half-height
				if(transform.localRotation.x != 0.0f || transform.localRotation.z != 0.0f)
				{
					// Any nonzero x or z component in the local rotation quaternion moves the slab
					// up instead of down.
					center.y += 0.625f;
				}
				else
				{
					center.y -= 0.625f;
				}

				collider.center = center;
				collider.size = size;
			}
		}
	}
}
