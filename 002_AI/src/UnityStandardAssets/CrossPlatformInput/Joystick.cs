/*
 * Turns pointer presses and drags on a UI element into values for two named virtual axes of
 * CrossPlatformInputManager. OnPointerDown records the press point. Each OnDrag clamps and snaps
 * the pointer offset, stores the resulting knob position in m_UpdatedPos, and passes it to
 * UpdateVirtualAxes, which divides it by movementRange, applies sensitivity and writes the axes.
 * Pointer up, disabling and subclass resets zero the axes. Start looks the axes up by name and
 * OnDestroy removes them.
 */
using System;
using System.Collections.Generic;

using Unity.Mathematics;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityStandardAssets.CrossPlatformInput
{
    public class Joystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public const AxisOption axesToUse = AxisOption.OnlyVertical;
        public string horizontalAxisName = "Horizontal";
        public string verticalAxisName = "Vertical";

        [SerializeField] protected Canvas referenceCanvas;

        /// <summary>
        /// When set, OnDrag finally leaves m_UpdatedPos as the offset from the press point instead
        /// of an absolute screen position.
        /// </summary>
        [SerializeField] protected bool fixedPosition;
        [SerializeField] protected bool accumulateAxisValue;

        public enum Descretization { none, quadrant, octant }
        public const Descretization descretizationDefault = Descretization.octant;
        public const Descretization descretizationDriving = Descretization.quadrant;

        [Range(0.5f, 10f)] public float xSensitivity = 1f;
        [Range(0.5f, 10f)] public float ySensitivity = 1f;

        /// <summary>
        /// Pixel distance of the pointer from the press point, per axis, below which that axis
        /// reads zero; it is measured before clamping and snapping.
        /// </summary>
        [Range(10f, 100f)] public float deadZone = 10f;

        /// <summary>
        /// Largest knob offset in pixels, and also the divisor that turns an offset into an axis
        /// value, so a full-range drag gives 1 before sensitivity.
        /// </summary>
        [Range(20, 200)] public int movementRange = 100;

        public bool linearMovement;
        /// <summary>
        /// When set, each drag rebases m_StartPos to the current pointer, so the axes follow
        /// movement since the previous drag event; m_Origin, used for the dead zone, stays at the
        /// press point.
        /// </summary>
        public bool rapidUpdate;
        public bool respectCameraInversionSettings;

        public enum AxisOption { Both, OnlyHorizontal, OnlyVertical }
        public bool m_UseX = true;
        public bool m_UseY = true;

        /// <summary>
        /// m_Origin changes only on pointer down; m_StartPos starts there but may move with
        /// rapidUpdate; m_UpdatedPos is the knob position read by subclasses.
        /// </summary>
        protected Vector3 m_Origin;
        protected Vector3 m_StartPos;
        protected Vector3 m_UpdatedPos = Vector3.zero;

        private CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis;
        private CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis;

        protected virtual void Start() 
        {
            CreateVirtualAxes();
        }

        protected void ClearVirtualAxes()
		{
            // Writes zero to each axis in use, so whatever reads the axes sees no input after the
            // pointer lifts or the component is disabled.
            if (m_UseX && (m_HorizontalVirtualAxis != null))
				m_HorizontalVirtualAxis.Update(0f);

            if (m_UseY && (m_VerticalVirtualAxis != null))
                m_VerticalVirtualAxis.Update(0f);
        }

        protected void UpdateVirtualAxes(Vector3 value, Vector3 deadZoneDelta) 
        {
            // While a race game exists but no race is running, both axes are zeroed regardless of
            // m_UseX and m_UseY, and the drag is ignored.
            if (MiniGame.RaceComposable.HasActiveGame && !MiniGame.RaceComposable.HasActiveRace) {
                m_HorizontalVirtualAxis?.Update(0f);
                m_VerticalVirtualAxis?.Update(0f);
                return;
            }

            // value is m_StartPos plus the knob offset, so delta is the negated offset; flipping y
            // here and negating x when writing restore the drag direction. Example: offset (50, 0)
            // with movementRange 100 gives delta (-0.5, 0), and the horizontal axis receives 0.5.
            var delta = m_StartPos - value;
            delta.y = -delta.y;
            delta /= movementRange;

            // Deadzone
            if (math.abs(deadZoneDelta.y) < deadZone) delta.y = 0;
            if (math.abs(deadZoneDelta.x) < deadZone) delta.x = 0;

            // A squared length of at most 0.015625 (length 0.125, about 12.5 px at range 100) is
            // replaced by a tiny upward y of 0.0078125/8 instead of the scaled offset.
            if (delta.sqrMagnitude <= 0.015625f)
            {
                delta = new Vector2(0f, 0.0078125f / 8);
            }

            // Larger offsets become length 1, discarding distance.
            else if(linearMovement) delta = delta.normalized;

            // Respect the user's camera inversion settings
            float xInversion = 1, yInversion = 1;
            if (respectCameraInversionSettings) {
                xInversion = SettingsManager.camereaInvertX ? -1 : 1;
                yInversion = SettingsManager.camereaInvertY ? -1 : 1;
            }

            // Sensitivity multiplies after normalizing, so with values up to 10 the axes can
            // receive up to 10 times the normalized offset.
            delta.x *= xSensitivity * xInversion;
            delta.y *= ySensitivity * yInversion;

            if (m_UseX && (m_HorizontalVirtualAxis != null))
                m_HorizontalVirtualAxis.Update(-delta.x);

            if (m_UseY && (m_VerticalVirtualAxis != null))
                m_VerticalVirtualAxis.Update(delta.y);
        }

        /// <summary>
        /// Called once from Start; unused axes keep null references, which the other methods check
        /// before use.
        /// </summary>
        private void CreateVirtualAxes() 
        {
            if (m_UseX)
				m_HorizontalVirtualAxis = CrossPlatformInputManager.GetVirtualAxis(horizontalAxisName);

			if (m_UseY)
                m_VerticalVirtualAxis = CrossPlatformInputManager.GetVirtualAxis(verticalAxisName);
        }

        public virtual void OnDrag(PointerEventData data)
        {
            Vector3 newPos = Vector3.zero;

            Vector3 dragPos = data.position;

            if (m_UseX && m_UseY) {
                float newX = dragPos.x - m_StartPos.x;
                float newY = dragPos.y - m_StartPos.y;
                var newDir = new Vector2(newX, newY);

                // Mode 1 (local player in a gizmo) keeps only the dominant axis before clamping;
                // mode 2 clamps to movementRange, then snaps the direction to the nearest 45
                // degrees while keeping the length.
                int mode = PlayerCharacter.localInstance && PlayerCharacter.localInstance.isInGizmo ? 1 : 2;

                if (mode == 1)
                    newDir = SnapToQuadrant(newDir);

                newDir = Vector2.ClampMagnitude(newDir, movementRange);

                // "Descretization"
                if (mode == 2)
                    newDir = SnapToOctant(newDir);

                newPos = newDir;
            }
            else {
                if (m_UseX) {
                    // The single-axis path truncates the pixel offset toward zero to an int and
                    // clamps it to plus or minus movementRange, leaving the other component zero.
                    int newX = (int)(dragPos.x - m_StartPos.x);
                    newX = Mathf.Clamp(newX, -movementRange, movementRange);
                    newPos.x = newX;
                }

                if (m_UseY) {
                    int newY = (int)(dragPos.y - m_StartPos.y);
                    newY = Mathf.Clamp(newY, -movementRange, movementRange);
                    newPos.y = newY;
                }
            }

            m_UpdatedPos = new Vector3(m_StartPos.x + newPos.x, m_StartPos.y + newPos.y, m_StartPos.z + newPos.z);
            // The dead zone gets the raw, unclamped offset from the press point, not the snapped
            // one.
            UpdateVirtualAxes(m_UpdatedPos, m_Origin - dragPos);

            // This runs after the axes are written, so it only changes what subclasses read.
            if (fixedPosition) m_UpdatedPos = newPos;

            if (rapidUpdate) m_StartPos = data.position;
        }

        public virtual void OnPointerUp(PointerEventData data)
        {
            ResetJoystickPosition();
        }

        public virtual void OnPointerDown(PointerEventData data)
        {
            m_StartPos = data.position;
            m_Origin = m_StartPos;
        }

        protected virtual void ResetJoystickPosition()
        {
            ClearVirtualAxes();
        }

        /// <summary>
        /// Example: (3, 4) lies at about 53 degrees; 53/45 rounds to 1, so the result is length 5
        /// at 45 degrees, about (3.54, 3.54).
        /// </summary>
        Vector2 SnapToOctant(Vector2 dir) {
            var slice = (float)(math.PI / 4); // 8 axis
            float angle = math.round(math.atan2(dir.y, dir.x) / slice) * slice;
            return new Vector2(math.cos(angle), math.sin(angle)) * dir.magnitude;
        }

        Vector2 SnapToQuadrant(Vector2 dir) {
            // Keeps the larger component; on a tie such as (5, -5) the vertical one wins, giving
            // (0, -5).
            if (math.abs(dir.x) > math.abs(dir.y))
                dir = new Vector2(dir.x, 0);
            else
                dir = new Vector2(0, dir.y);
            return dir;
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
            ResetJoystickPosition();
        }

        /// <summary>
        /// Unregisters the looked-up axes from the manager when the component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (m_UseX && (m_HorizontalVirtualAxis != null))
				m_HorizontalVirtualAxis.Remove();

			if (m_UseY && (m_VerticalVirtualAxis != null))
                m_VerticalVirtualAxis.Remove();
        }
    }
}
