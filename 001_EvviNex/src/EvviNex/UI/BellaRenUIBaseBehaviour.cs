using System;
using System.Linq;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using SortingLayer = UnityEngine.SortingLayer;

namespace EvviNex.UI
{
    /// <summary>
    /// Every UI element MUST inherit from this class at the minimum for visual representation of any kind
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class BellaRenUIBaseBehaviour : UIBehaviour
    {
        // Primary Properties //
        private RectTransform rectTransform;
        private RectTransform parentRectTransform;
        private Camera camera;
        private Canvas parentCanvas;
        private Canvas canvas;
        private CanvasScaler canvasScaler;
        private CanvasRenderer canvasRenderer;
        private CanvasGroup canvasGroup;

        #region Virtual Properties and Methods

        /// <summary>
        /// Set this to true to get debug mode that will print various things to the debug log
        /// </summary>
        public virtual bool isDebug
        {
            get { return false; }
        }

        #endregion
        
        #region Initialization
        protected override void Awake()
        {
            // base.Awake must run before Initialize so that UIBehaviour setup is done before
            // subclasses use their components.
            base.Awake();
            
            Initialize();
        }

        /// <summary>
        /// A virtual initialization method for any of the children of this class to be able to setup/initialize their components and variables.
        /// Use this instead of Awake since this method is called within Awake.
        /// </summary>
        protected virtual void Initialize()
        {
            
        }
        #endregion
        
        #region Cached References

        public RectTransform RectTransform => this.GetComponentIfNull(ref rectTransform);

        public RectTransform ParentRectTransform
        {
            get
            {
                // Stays null for a root object, so it is looked up again on each access until a
                // parent exists.
                if (parentRectTransform == null && RectTransform.parent != null)
                {
                    parentRectTransform = RectTransform.parent.GetComponent<RectTransform>();
                }

                return parentRectTransform;
            }
        }
        
        protected Camera Camera
        {
            get
            {
                if (camera == null)
                {
                    // Only set when it is null, so after a canvas camera change this keeps the old
                    // camera unless UpdateCanvasCamera is used.
                    camera = Canvas?.worldCamera;
                }

                return camera;
            }
        }

        protected void UpdateCanvasCamera(Camera newCamera)
        {
            camera = newCamera;
            // The field and the canvas are updated together so the cached camera matches what the
            // canvas renders with.
            Canvas.worldCamera = newCamera;
        }

        public Vector2 ScreenPosition => RectTransform.GetScreenPosition();

        /// <summary>
        /// Gets the top most Canvas on this ui element.
        /// </summary>
        public Canvas ParentCanvas
        {
            get
            {
                if(parentCanvas == null)
                {
                    parentCanvas = RectTransform.GetTopmostCanvas();
                }
                return parentCanvas;
            }
        }

        /// <summary>
        /// Gets the Canvas in the parent hierarchy of this ui element.
        /// </summary>
        public Canvas Canvas => this.GetComponentInParentIfNull(ref canvas);

        public CanvasScaler CanvasScaler => Canvas?.GetComponentIfNull(ref canvasScaler);

        public CanvasRenderer CanvasRenderer => this.GetComponentIfNull(ref canvasRenderer);

        /// <summary>
        /// Adds a CanvasGroup when one is missing, so just reading IsVisible, Interactable or
        /// RaycastTarget can create one.
        /// </summary>
        public CanvasGroup CanvasGroup => this.AddComponentIfNull(ref canvasGroup);
        
        #endregion

        #region Convenience Properties
        
        public virtual bool IsVisible 
        { 
            // Any alpha above zero counts as visible, including a partial fade.
            get => CanvasGroup.alpha > 0f;
            // Showing always restores the stored alpha of 1, not whatever alpha the group had
            // before hiding.
            set => CanvasHider.SetAlpha(CanvasGroup, value ? canvasGroupAlphaValue : 0f);
        }
        private float canvasGroupAlphaValue = 1;
        
        public bool Interactable
        { 
            get => CanvasGroup.interactable;
            set => CanvasGroup.interactable = value;
        }
        
        public bool RaycastTarget
        { 
            get => CanvasGroup.blocksRaycasts;
            set => CanvasGroup.blocksRaycasts = value;
        }
        #endregion

        #region Misc + Utility Methods

        protected ValueDropdownList<SortingLayer> SortingLayersDropdown()
        {
            // Layer names come from the Distinct list, but values are taken from
            // SortingLayer.layers by the same index, so the two only line up while no duplicates
            // are removed.
            string[] layerNames = SortingLayer.layers.Distinct().Select(l => l.name).ToArray();
            var dropdownList = new ValueDropdownList<SortingLayer>();
            
            if (layerNames.IsGreaterThanZero())
            {
                int count = layerNames.Length;
                
                for (int i = 0; i < count; i++)
                {
                    dropdownList.Add(layerNames[i], SortingLayer.layers[i]);
                }
            }

            return dropdownList;
        }
        #endregion
    }
}
