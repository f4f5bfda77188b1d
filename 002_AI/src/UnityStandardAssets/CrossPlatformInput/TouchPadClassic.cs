/*
 * A simpler camera touch area that writes two CrossPlatformInputManager virtual axes, which it
 * looks up on Start. During a press, Update measures this frame's movement of the pressing touch,
 * or of the mouse when no such touch exists. That movement is scaled by screen width and
 * sensitivity and written to the axes. After release the last delta shrinks by inertia each frame
 * until it is zeroed. OnDrag only records the raw drag in the static dragDirection, which Update
 * clears every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityStandardAssets.CrossPlatformInput
{
	public class TouchPadClassic : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler 
	{
		public string 											horizontalAxisName = "Horizontal";
		public string 											verticalAxisName = "Vertical";
		public float 											Xsensitivity = 1f;
		public float 											Ysensitivity = 1f;


		[Range(0f, 0.95f)] public float							inertia = 0.5f;
		/// <summary>
		/// Pointer id of the press, used directly as an index into Input.touches; -1 when not
		/// dragging.
		/// </summary>
		private int 											m_Id = -1;
		private Vector2 											pointerDelta = Vector2.zero;
		private Vector2											delta = Vector2.zero;
		private CrossPlatformInputManager.VirtualAxis 			m_HorizontalVirtualAxis;
		private CrossPlatformInputManager.VirtualAxis 			m_VerticalVirtualAxis;
		private bool 											m_Dragging;
		private Vector2 										m_PreviousTouchPos;
		private float 											decay = 0.5f;

		public static Vector2									dragDirection = Vector2.zero;




		private void Start()
		{
			CreateVirtualAxes();
		}

		void OnEnable()
		{
			m_Dragging = false;
		}

		void CreateVirtualAxes()
		{
			m_HorizontalVirtualAxis = CrossPlatformInputManager.GetVirtualAxis(horizontalAxisName);
			m_VerticalVirtualAxis = CrossPlatformInputManager.GetVirtualAxis(verticalAxisName);
		}

		void UpdateVirtualAxes(Vector2 value)
		{
			var invertX = SettingsManager.camereaInvertX ? -1 : 1;
			var invertY = SettingsManager.camereaInvertY ? -1 : 1;
			
			m_HorizontalVirtualAxis.Update(value.x * invertX);
			m_VerticalVirtualAxis.Update(value.y * invertY);
		}

		void Update()
		{
			if (!m_Dragging)
			{
				// Coasting: the delta is multiplied by inertia each frame, so 0.5 halves it. A
				// squared magnitude above 1 is written as is, and one between 0 and 1 is zeroed
				// and written once.
				pointerDelta *= inertia;
				float mag = pointerDelta.sqrMagnitude;
				if (mag < 1f && mag > 0f)
				{
					pointerDelta = Vector2.zero;
					UpdateVirtualAxes(pointerDelta);
				}

				if(mag > 1f)
				{
					UpdateVirtualAxes(pointerDelta);
				}
			}
			else
			{
				// The id must be a valid index into the current touches. Otherwise the mouse path
				// runs, and a released mouse button ends the drag, though this frame's delta is
				// still written.
				if (Input.touchCount > m_Id && m_Id > -1 && Input.touches != null && Input.touches.Length > 0)
				{
					delta = Input.touches[m_Id].position - m_PreviousTouchPos;
					m_PreviousTouchPos = Input.touches[m_Id].position;
					// Dividing by Screen.width turns a 540 px move on a 1080-wide screen into 0.5
					// before sensitivity is applied.
					pointerDelta = delta * 1f / Screen.width;
					pointerDelta.x *= Xsensitivity;
					pointerDelta.y *= Ysensitivity;
				}
				else
				{
					if (!Input.GetMouseButton(0))
					{
						ReleaseDrag();
					}

					Vector2 deltaSinceLastFrame = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - m_PreviousTouchPos;
					delta = deltaSinceLastFrame;
					m_PreviousTouchPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					pointerDelta = delta * 1f / Screen.width;
					pointerDelta.x *= Xsensitivity;
					pointerDelta.y *= Ysensitivity;
				}

				UpdateVirtualAxes(pointerDelta);
			}

			// Reset the drag direction.
			dragDirection = Vector2.zero;
		}
		
		
		public void OnDrag(PointerEventData data)
		{
			dragDirection = data.delta;
		}
		
		public void OnPointerDown(PointerEventData data)
		{
			m_Dragging = true;
			m_Id = data.pointerId;
			m_PreviousTouchPos = data.position;
		}



		public void OnPointerUp(PointerEventData data)
		{
			ReleaseDrag();
			dragDirection = Vector2.zero;
		}

		public void ReleaseDrag()
		{
			// Clearing m_Id and m_Dragging hands Update back to coasting on the next frame.
			m_Dragging = false;
			m_Id = -1;
			decay = Mathf.Clamp(delta.magnitude, 0f, 200f) * 0.0025f;
            decay += decay * inertia;
		}

		/// <summary>
		/// Axes are unregistered by name only if they still exist when the pad is destroyed.
		/// </summary>
		void OnDestroy()
		{
			if (CrossPlatformInputManager.AxisExists(horizontalAxisName))
				CrossPlatformInputManager.UnRegisterVirtualAxis(horizontalAxisName);
			if (CrossPlatformInputManager.AxisExists(verticalAxisName))
				CrossPlatformInputManager.UnRegisterVirtualAxis(verticalAxisName);
		}
	}
}
