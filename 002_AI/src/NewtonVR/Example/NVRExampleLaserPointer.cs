/*
 * On start, caches its own LineRenderer and the parent's NVRHand, then disables itself; its late
 * update has no body.
 */
using UnityEngine;

namespace NewtonVR.Example
{
	public class NVRExampleLaserPointer : MonoBehaviour
	{
		public Color LineColor;
		public float LineWidth = 0.02f;
		private LineRenderer line;

		private NVRHand hand;

		void Start()
		{
			this.line = this.GetComponent<LineRenderer>();
			this.hand = this.transform.parent.GetComponent<NVRHand>();

			this.enabled = false;
		}

		void LateUpdate()
		{

		}

	}
}
