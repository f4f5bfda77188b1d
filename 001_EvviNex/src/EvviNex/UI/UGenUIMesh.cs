/*
 * Makes a MeshRenderer under a UI canvas follow canvas visibility and scale. When the base class
 * reports a CanvasGroup change, the renderer is switched off at alpha 0 and on otherwise, and
 * child renderers copy its state. On enable, which also runs in edit mode because of
 * ExecuteInEditMode, the local scale is set from serialized base scales times the canvas's
 * reference pixels per unit. CalculateAndApplyScaling separately fits the object to its parent
 * RectTransform.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UI.Generic.Animatable;

namespace EvviNex.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshRenderer))]
    public class UGenUIMesh : BellaRenUIBaseBehaviour
    {
        /// <summary>
        /// Smallest takes the smaller of the width and height ratios, so the object fits inside the
        /// parent; Largest takes the larger, so it covers the parent.
        /// </summary>
        public enum FitMode
        {
            Smallest,
            Largest
        }

        /// <summary>
        /// Used when no Canvas is found, and as the multiplier applied to fit scales.
        /// </summary>
        private const float defaultReferencePixelsPerUnit = 100f;

        private SortingGroup sortingGroup = null;
        private SortingGroup SortingGroup
        {
            get
            {
                return this.GetComponentIfNull(ref sortingGroup);
            }
        }

        private SortingGroup[] childrenSortingGroups = null;
        private SortingGroup[] ChildrenSortingGroups
        {
            get
            {
                return this.GetComponentsInChildrenWithoutParentIfNull(ref childrenSortingGroups);
            }
        }

        [SerializeField]
        private float normalUnifromLocalScale = 1f;
        [SerializeField]
        private Vector3 normalScale = Vector3.one;

        [SerializeField, ValueDropdown(nameof(SortingLayersDropdown))]
        private SortingLayer sortingLayer;
        [SerializeField]
        private int orderInLayer;

        [ReadOnly, SerializeField]
        private float defaultAlpha = 1f;

        private MeshRenderer meshRenderer = null;
        public MeshRenderer MeshRenderer
        {
            get
            {
                return this.GetComponentIfNull(ref meshRenderer);
            }
        }
        private MeshFilter meshFilter = null;
        public MeshFilter MeshFilter
        {
            get
            {
                return this.GetComponentIfNull(ref meshFilter);
            }
        }
        public Mesh Mesh
        {
            get
            {
                return this.GetComponentIfNull(ref meshFilter).sharedMesh;
            }
        }
        private MeshRenderer[] childrenMeshRenderers = null;
        public MeshRenderer[] ChildrenMeshRenderers
        {
            get
            {
                return this.GetComponentsInChildrenWithoutParentIfNull(ref childrenMeshRenderers);
            }
        }

        /// <summary>
        /// When set, this object's CanvasGroup alpha is copied from the CanvasGroup on the Canvas
        /// object before visibility is decided.
        /// </summary>
        [SerializeField]
        private bool useParentCanvasGroupAlpha = false;
        [SerializeField]
        private bool useNormalUniformLocalScale = false;
        [SerializeField]
        private FitMode m_FitMode = FitMode.Smallest;

        protected override void OnCanvasGroupChanged()
        {
            base.OnCanvasGroupChanged();
            UpdateMeshRendererFromCanvasGroup();
        }

        private void UpdateMeshRendererFromCanvasGroup()
        {
            //get canvas groups alpha value if needed. This is done if you don't want to handle
            //alpha values for every single mesh renderer for example
            if (useParentCanvasGroupAlpha)
            {
                CanvasHider.SetAlpha(CanvasGroup, Canvas.GetComponent<CanvasGroup>().alpha);
            }
            
            //enable/disable the mesh renderer as needed.
            if(CanvasGroup.alpha == 0)
            {
                // Reached only at an alpha of exactly 0; any other value, such as 0.01, leaves the
                // renderer on.
                MeshRenderer.enabled = false;
            }
            else if(CanvasGroup.alpha == 1)
            {
                MeshRenderer.enabled = true;
            }
            else
            {
                //this means the alpha is in between 0 and 1
                MeshRenderer.enabled = true;
            }

            //update children mesh renderers as well
            UpdateChildrenMeshRenderersEnabled();

            UpdateMeshRenderersSortingLayer();
        }

        private void UpdateChildrenMeshRenderersEnabled()
        {
            var tempChildrenRenderers = ChildrenMeshRenderers;
            // With no cached children there is nothing to update.
            if (tempChildrenRenderers == null)
            {
                return;
            }
            tempChildrenRenderers.ForEach(c =>
            {
                // Skips entries whose objects were destroyed, since Unity's null check reports
                // them as null.
                if (c != null && c.gameObject != null)
                {
                    // Children copy the parent renderer's state, so they hide and show with it.
                    c.enabled = MeshRenderer.enabled;
                }
            });
        }

        private void UpdateMeshRenderersSortingLayer()
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // In the editor outside play mode, the cached child renderer array is cleared on each
            // enable.
            if(Application.isEditor && !Application.isPlaying)
            {
                childrenMeshRenderers = null;
            }
            UpdateMeshRenderersSortingLayer();
            UpdateLocalScaleFromCanvas();
        }

        private void UpdateLocalScaleFromRecTransform()
        {
            CalculateAndApplyScaling();
        }

        public void CalculateAndApplyScaling()
        {
            // Both casts need RectTransforms, on the parent and on this object, and this object's
            // rect must have nonzero width and height for the ratios.
            var containerRect = transform.parent as RectTransform;
            var spriteRect = transform as RectTransform;

            var widthRatio = containerRect.rect.width / spriteRect.rect.width;
            var heightRatio = containerRect.rect.height / spriteRect.rect.height;
            var scaleFactor = 1f;

            // Example: a parent of 200 by 100 and an own rect of 100 by 100 give ratios 2 and 1;
            // Smallest picks 1 and Largest picks 2.
            switch (m_FitMode)
            {
                case FitMode.Smallest:
                    scaleFactor = widthRatio > heightRatio ? heightRatio : widthRatio;
                    break;

                case FitMode.Largest:
                    scaleFactor = widthRatio < heightRatio ? heightRatio : widthRatio;
                    break;
            }

            widthRatio *= defaultReferencePixelsPerUnit;
            heightRatio *= defaultReferencePixelsPerUnit;
            scaleFactor *= defaultReferencePixelsPerUnit;


            // The factor is applied uniformly to all three axes, so the Smallest example above
            // ends at a local scale of 100.
            spriteRect.localScale = Vector3.Scale(Vector3.one, new Vector3(scaleFactor, scaleFactor, scaleFactor));
        }

        private void UpdateLocalScaleFromCanvas()
        {
            if (useNormalUniformLocalScale)
            {
                // Example: a uniform scale of 1 on a canvas with reference pixels per unit 100
                // gives a local scale of 100 on each axis; with no Canvas the default 100 is used.
                transform.localScale = Vector3.one * normalUnifromLocalScale * (Canvas != null ? Canvas.referencePixelsPerUnit : defaultReferencePixelsPerUnit);
            }
            else
            {
                transform.localScale = normalScale * (Canvas != null ? Canvas.referencePixelsPerUnit : defaultReferencePixelsPerUnit);
            }
        }

        private void UpdateLocalScaleTransformFromCanvas()
        {
            // Multiplies the current scale, so each call compounds: two calls at 100 scale the
            // object by 10000.
            transform.localScale = transform.localScale * Canvas.referencePixelsPerUnit;
        }
    }
}
