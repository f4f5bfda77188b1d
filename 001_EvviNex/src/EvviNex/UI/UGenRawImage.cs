using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace EvviNex.UI
{
    /// <summary>
    /// This class is for the UGenRawImage component. This component has a private UnityEngine.UI.RawImage reference that is automatically grabbed via the property RawImage.
    /// Users may set the texture via the property drawer that shows up in the editor when selecting the initial UGenRawImage component.
    /// If you load a texture via script or code during runtime use the mutator methods to properly update the aspect ratio component if neccessary.
    /// </summary>
    [RequireComponent(typeof(RawImage), typeof(AspectRatioFitter)), DisallowMultipleComponent]
    public class UGenRawImage : BellaRenUIElement
    {
        /// <summary>
        /// If you are changing the image texture from the inspector, or via the Value Drawer make sure to update the
        /// AspectRatioFitter in order to ensure your new texture is the proper aspect ratio when being rendered.
        /// </summary>
        [SerializeField, OnValueChanged(nameof(UpdateRawImageTexture))]
        private Texture rawImageTexture;

        #region RawImage/Texture Variables
        private RawImage rawImage = null;
        public RawImage RawImage
        {
            get 
            {
                this.GetComponentIfNull(ref rawImage);
                return rawImage;
            }
        }

        [SerializeField]
        private float aspectRatio = 7f;
        private AspectRatioFitter aspectRatioFitter = null;
        public AspectRatioFitter AspectRatioFitterHelper
        {
            get
            {
                this.GetComponentIfNull(ref aspectRatioFitter);
                return aspectRatioFitter;
            }
        }
        #endregion

        #region Textures/AspectRatio Setter Methods
        /// <summary>
        /// Writes the new texture to the RawImage, then updates the fitter from that texture.
        /// </summary>
        private void UpdateRawImageTexture(Texture newTexture)
        {
            RawImage.texture = newTexture;
            UpdateImageWithAspectRatio();
        }

        /// <summary>
        /// Call UpdateImageWithAspectRatio() if you have changed the texture via script to properly update the AspectRatioFitter settings.
        /// </summary>
        public void UpdateImageWithAspectRatio()
        {
            // A texture set on the RawImage directly is kept and stored in the serialized field.
            if (RawImage.texture != null)
                rawImageTexture = RawImage.texture;
            RawImage.texture = rawImageTexture;
            if (rawImageTexture != null)
            {
                // The fitter is turned off while the native size is applied so it does not
                // override the measured size.
                AspectRatioFitterHelper.aspectMode = AspectRatioFitter.AspectMode.None;
                RawImage.SetNativeSize();
                // A 1920x1080 texture gives about 1.78. A zero height would divide by zero.
                float newAspectRatio = (float)RawImage.texture.width / (float)RawImage.texture.height;
                AspectRatioFitterHelper.aspectRatio = newAspectRatio;
                // FitInParent keeps that ratio while fitting inside the parent rect.
                AspectRatioFitterHelper.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                RawImage.SetNativeSize();
                // Stored so the inspector shows the ratio last applied.
                aspectRatio = newAspectRatio;
            }
        }
        #endregion
    }
}
