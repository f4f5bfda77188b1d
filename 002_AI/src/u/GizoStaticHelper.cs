/*
 * Extension helpers that map GameObjects, transforms, colliders, collisions and rigidbodies to
 * their gizmo, player or PlayerOrAi, and to the rigidbody that really moves them. A player or bot
 * seated in a gizmo resolves to the gizmo's body instead of its own. Collider and collision
 * helpers start from the attached rigidbody and return null when there is none.
 */
using System.Runtime.CompilerServices;
using Photon.Pun;
using Unity.Mathematics;
using UnityEngine;

namespace u
{
	internal static class GizoStaticHelper
	{
		internal static bool IsGizmoRoot(this GameObject go) => go.CompareTag(Gizmo.goTag);

		internal static Gizmo GetGizmo(this Transform tr) => Gizmo.Get(tr);
		internal static Gizmo GetGizmo(this GameObject tr) => Gizmo.Get(tr);
		internal static Gizmo GetGizmo(this Collider c) => Gizmo.Get(c.transform);
		internal static Gizmo GetGizmo(this Rigidbody rb) => rb?.GetComponent<Gizmo>();

		/// <summary>
		/// Walks up the parent chain starting at the child itself, so an object counts as a child
		/// of itself.
		/// </summary>
		internal static bool IsChildOf(this GameObject child, GameObject parent)
		{
			if (parent == null)
			{
				return false;
			}
			Transform current = child.transform;
			Transform targetTransform = parent.transform;
			do
			{
				if (current == targetTransform)
				{
					return true;
				}
				current = current.parent;
			} while (current != null);
			return false;
		}
		
		internal static bool IsInGizmo(this GameObject tr) => Gizmo.Is(tr);
		internal static bool IsInGizmo(this Transform tr) => Gizmo.Get(tr) != null;
		/// <summary>
		/// Checks the tag on the rigidbody's own object, so only a gizmo root body matches.
		/// </summary>
		internal static bool IsInGizmo(this Rigidbody rb) => rb && rb.gameObject.CompareTag(Gizmo.goTag);

		internal static Rigidbody GetEffectiveRigidBody(this GameObject me)
		{
			// Players and bots return the gizmo body while seated, otherwise their own; anything
			// else gets the nearest rigidbody on itself or a parent.
			if (Layer.IsLayerBot(me) || Layer.IsLayerPlayer(me))
			{
				var po = me.GetComponent<PlayerOrAi>();
				return po.isInGizmo ? po.GetGizmo().rb : po.rb;
			}
			return me.GetComponentInParent<Rigidbody>();
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static Gizmo GetGizmo(this Collision c)
		{
			Rigidbody rb = c.rigidbody;
			if (rb == null)
				return null;
			
			return Gizmo.Get(rb.gameObject);
		}
		
		/// <summary>
		/// Does not search parents, so the object itself must carry the component. Order tried:
		/// player on the player layer, the gizmo's controller when local, a local sitter, then the
		/// first seat holding any PlayerCharacter.
		/// </summary>
		internal static PlayerCharacter GetPlayerNoRecurse(this GameObject goOther)
		{
			if (Layer.IsLayerPlayer(goOther))
			{
				var po = goOther.GetComponent<PlayerCharacter>();
				if (po)
					return po;
			}

			if (Layer.IsLayerGizmo(goOther))
			{
				var gizmo = goOther.GetComponent<Gizmo>();
				if (gizmo)
				{
					if (PlayerHelpers.IsLocalPlayer(gizmo.controller)) {
						return gizmo.controller as PlayerCharacter;
					}
					foreach (var seat in gizmo.seats)
					{
						if (seat.sitter && PlayerHelpers.IsLocalPlayer(seat.sitter))
						{
							return seat.sitter as PlayerCharacter;
						}
					}
					// there is no local player in the seats, just return a generic player
					foreach (var seat in gizmo.seats)
					{
						if (seat.sitter && seat.sitter is PlayerCharacter a)
							return a;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Prefers the gizmo's controller, then the first occupied seat, whether player or AI.
		/// </summary>
		internal static PlayerOrAi GetPlayerOrAiNoRecurse(this GameObject goOther)
		{
			if (Layer.IsLayerPlayerOrAi(goOther))
			{
				var po = goOther.GetComponent<PlayerOrAi>();
				if (po)
					return po;
			}

			if (Layer.IsLayerGizmo(goOther))
			{
				var gizmo = goOther.GetComponent<Gizmo>();
				if (gizmo)
				{
					if (gizmo.controller != null)
					{
						return gizmo.controller;
					}
					foreach (var seat in gizmo.seats)
					{
						if (seat.sitter)
						{
							return seat.sitter;	
						}
					}	
				}
			}

			return null;
		}

		internal static PlayerOrAi GetPlayerOrAi(this Collision c)
		{
			Rigidbody rb = c.rigidbody;
			if (rb == null)
				return null;
			
			return rb.gameObject.GetPlayerOrAiNoRecurse();
		}
		
		internal static PlayerCharacter GetPlayer(this Collision c)
		{
			Rigidbody rb = c.rigidbody;
			if (rb == null)
				return null;
			
			return rb.gameObject.GetPlayerNoRecurse();
		}
		
		internal static PlayerCharacter GetPlayer(this Collider c)
		{
			Rigidbody rb = c.attachedRigidbody;
			if (rb == null)
				return null;
			
			return rb.gameObject.GetPlayerNoRecurse();
		}
		
		internal static PlayerOrAi GetPlayerOrAi(this Collider c)
		{
			Rigidbody rb = c.attachedRigidbody;
			if (rb == null)
				return null;
			
			return rb.gameObject.GetPlayerOrAiNoRecurse();
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static Rigidbody GetEffectiveRigidBody(this Collision c)
		{
			// A collision without a rigidbody passes null on, which returns null.
			return c.rigidbody.GetEffectiveRigidBody();
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static Rigidbody GetEffectiveRigidBody(this Collider c)
		{
			return c.attachedRigidbody.GetEffectiveRigidBody();
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static Rigidbody GetEffectiveRigidBody(this Rigidbody r)
		{
			if (r == null)
			{
				return null;
			}
			// Only objects on the player or AI layers are checked for a seated occupant.
			var po = Layer.IsLayerPlayerOrAi(r.gameObject) ? r.GetComponent<PlayerOrAi>() : null;
			return po && po.isInGizmo ? po.GetGizmo().rb : r;
		}

		public static bool IsLocalPlayerGizmo(this Gizmo g)
		{
			return g == Gizmo.localInstance;
		}
	}
}
