/*
 * Registers itself as the static instance in Awake and routes every hold query and drop through
 * RightHand, the only entry in Hands. NVRHand writes lastHeld and throwEndTime when a hold ends.
 */
using UnityEngine;

namespace NewtonVR
{
	public class NVRPlayer : MonoBehaviour
	{
		public static NVRPlayer Instance;
		public NVRHead Head;
		public NVRHand LeftHand;
		public NVRHand RightHand;
		[HideInInspector] public NVRHand[] Hands;
		public static GameObject lastHeld;
		public static float throwEndTime;
		
		/// <summary>
		/// These go through Instance, so Awake must have run with RightHand set; heldClean also
		/// clears a stale hold.
		/// </summary>
		internal static GameObject heldGo => Instance.RightHand.heldGo;
		internal static IHandInteractable held => Instance.RightHand.held;
		internal static IHandInteractable heldClean => Instance.RightHand.CleanHolding();

		public bool isHoldingAnything
		{
			get
			{
				return RightHand.isHoldingAnything;
			}
		}

		public bool IsHolding( GameObject go ) {
			return RightHand.IsHolding( go );
		}
		public bool DropIfHolding( GameObject go ) {
			if( RightHand.IsHolding( go ) ) {
				RightHand.EndInteraction( false );
				return true;
			}
			return false;
		}
		/// <summary>
		/// Moves the held object's transform directly by delta, not through its Rigidbody.
		/// </summary>
		public void TranslateCarrying( Vector3 delta ) {
			GameObject go = RightHand.heldGo;
			if( go != null ) {
				go.transform.position += delta;
			}
		}

		private void Awake()
		{
			Instance = this;

			if (this.Head == null)
			{
				this.Head = this.GetComponentInChildren<NVRHead>(true);
			}

			if (this.RightHand == null)
			{
				Debug.LogError("[FATAL ERROR] Please set the left and right hand to a nvrhands.");
			}

			this.Hands = new NVRHand[] { this.RightHand};
		}

		public void DropEverything()
		{
			foreach (NVRHand hand in Hands)
			{
				if (hand.isHoldingAnything)
				{
					hand.EndInteraction(false);
				}
			}
		}
	}
}
