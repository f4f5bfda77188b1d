using EvviNex;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvviNex.UI
{
    #region Overall UI Views
    /// <summary>
    /// Main Canvas, can be overlay or world.
    /// There can only be one root main canvas at a time if using a CanvasHelper spawned canvas
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster))]
    public class BellaRenCanvas : BellaRenUIBaseBehaviour
    {
        
    }
    
    /// <summary>
    /// The RectTransform is sized in pixels and then scaled down so that the canvas measures
    /// worldCanvasSizeInMeters wide and keeps its aspect ratio.
    /// </summary>
    public class BellaRenWorldSpaceCanvas : BellaRenCanvas
    {
        #region Properties
        [OnValueChanged("OnTargetResolutionChanged", false), BoxGroup("Target Resolution", true, false)]
        [SerializeField, MinValue(0.001f)]
        private float targetResolutionWidth = 1920f;
        
        [OnValueChanged("OnTargetResolutionChanged", false), BoxGroup("Target Resolution", true, false)]
        [SerializeField, MinValue(0.001f)]
        private float targetResolutionHeight = 1080f;
        /// <summary>
        /// Only rebuilt from the width and height fields when one of them changes in the Inspector
        /// or Reset Values is pressed.
        /// </summary>
        private Vector2 targetResolution = new Vector2(1920f, 1080f);

        [OnValueChanged("OnTargetResolutionChanged", false)]
        [SerializeField, MinValue(0.001f)]
        private float worldCanvasSizeInMeters = 1f;

        [Button("Reset Values")]
        [SerializeField]
        private void ResetValues()
        {
            targetResolutionWidth = 1920f;
            targetResolutionHeight = 1080f;
            worldCanvasSizeInMeters = 1f;

            // Changing the fields directly does not trigger OnValueChanged, so it is called by
            // hand to apply the new size.
            OnTargetResolutionChanged();
        }

        private void OnTargetResolutionChanged()
        {
            targetResolution = new Vector2(targetResolutionWidth, targetResolutionHeight);
            UpdateTargetResolution(targetResolution);
        }

        private void UpdateTargetResolution(Vector2 newResolution)
        {
            // Clamp newResolution.x and newResolution.y to a minimum of 0.01
            newResolution.x = Mathf.Max(newResolution.x, 0.01f);
            // Keeps the divisions below from producing Infinity for a zero or negative size.
            newResolution.y = Mathf.Max(newResolution.y, 0.01f);
            
            // Set the sizeDelta to the targetResolution. This is used to give us proper aspect ratio scaling for the worldCanvasSize
            RectTransform.SetWidthAndHeight(newResolution);
            
            // Set the scale of the RectTransform object to the world-canvas size divided by the targetResolution.
            // This is how we get the proper aspect ratio using width and height for our world canvas.
            float widthScale = worldCanvasSizeInMeters / newResolution.x;
            // Both axes use the width's scale factor, for example 1 m over 1920 by 1080 gives a
            // scale of about 0.00052, so the canvas is 1 m wide in world space and keeps
            // the pixel aspect ratio.
            float heightScale = worldCanvasSizeInMeters / newResolution.y;
            var localScale = new Vector3(widthScale, widthScale, 1);
            RectTransform.SetLocalScale(localScale);
        }
        #endregion

        public void ResetWorldSpacePosition()
        {
            // Position is reset in world space but rotation in local space.
            transform.ResetPosition();
            transform.ResetLocalRotation();
        }
    }
    #endregion
}
