/*
 * Configures a UnityEngine.UI.Image from serialized fields and builds the Odin inspector around
 * it. ToggleImage is the central step: it makes sure an Image exists, points imageGraphic at it,
 * and pushes color, material and raycast settings plus sprite, type and fill settings onto it. It
 * runs on enable, on every inspector draw, during sliced-type validation and whenever ImageGraphic
 * is read. The component's fields are therefore the source of truth, and values changed directly
 * on the Image get overwritten. The private bool methods decide which fields the inspector shows.
 */
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using EvviNex.TRoutines;

namespace EvviNex.UI
{
    /// <summary>
    /// This is class is for the UGenImage component. This component will have one (1) image component attached to it and will provide the user a property drawer in the Unity Editor to manipulate members for the Image component. Members like Image.Type, Image.FillMethod controlled by a dropdown when the current image type is set to Filled. Sets the image to be raycast target or not
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer)), DisallowMultipleComponent]
    public class UGenImage : BellaRenUIElement
    {
        #region Inspector Methods
        /// <summary>
        /// Builds the fillOrigin dropdown for the current fill method. The integers follow Unity's
        /// Image.Origin enums for that method, so Radial360 maps Bottom 0, Right 1, Top 2, Left 3;
        /// the default branch shares the horizontal labels.
        /// </summary>
        private ValueDropdownList<int> FillValuesFunction()
        {
            ValueDropdownList<int> dropdown;
            switch (filledMethod)
            {
                case Image.FillMethod.Horizontal:
                default:
                    dropdown = new ValueDropdownList<int>()
                {
                     { "Left", 0 },
                     { "Right", 1 }
                };
                    return dropdown;
                case Image.FillMethod.Vertical:
                    dropdown = new ValueDropdownList<int>()
                {
                    { "Bottom", 0 },
                    { "Top", 1 }
                };
                    return dropdown;
                case Image.FillMethod.Radial90:
                    dropdown = new ValueDropdownList<int>()
                {
                    { "BottomLeft", 0 },
                    { "TopLeft", 1 },
                    { "TopRight", 2 },
                    { "BottomRight", 3 }
                };
                    return dropdown;
                case Image.FillMethod.Radial180:
                    dropdown = new ValueDropdownList<int>()
                {
                    { "Bottom", 0 },
                    { "Left", 1 },
                    { "Top", 2 },
                    { "Right", 3 }
                };
                    return dropdown;
                case Image.FillMethod.Radial360:
                    dropdown = new ValueDropdownList<int>()
                {
                    { "Bottom", 0 },
                    { "Right", 1 },
                    { "Top", 2 },
                    { "Left", 3 }
                };
                    return dropdown;
            }
        }
        private bool IsSpriteNull()
        {
            return !Image || Image.sprite == null;
        }
        private bool IsFillMethodType(Image.FillMethod fillMethodProperty)
        {
            return filledMethod == fillMethodProperty;
        }
        private bool IsFillMethodHorizontal()
        {
            return IsFillMethodType(Image.FillMethod.Horizontal);
        }
        private bool IsFillMethodVertical()
        {
            return IsFillMethodType(Image.FillMethod.Vertical);
        }
        private bool IsFillMethodRadial90()
        {
            return IsFillMethodType(Image.FillMethod.Radial90);
        }
        private bool IsFillMethodRadial180()
        {
            return IsFillMethodType(Image.FillMethod.Radial180);
        }
        private bool IsFillMethodRadial360()
        {
            return IsFillMethodType(Image.FillMethod.Radial360);
        }
        /// <summary>
        /// Runs ToggleImage as a side effect, so validating also syncs the Image. The check passes
        /// unless the type is Sliced on an existing Image whose sprite has no border, and it passes
        /// when no Image exists yet.
        /// </summary>
        private bool ValidateSlicedImageType(Image.Type property)
        {
            ToggleImage();
            return imageType != Image.Type.Sliced || (!Image || Image.hasBorder);
        }
        private bool ShowFillImageProperties()
        {
            return Image && Image.sprite && imageType == Image.Type.Filled;
        }
        /// <summary>
        /// Radial methods are the only ones with a clockwise setting, so fillClockwise is shown
        /// just for them.
        /// </summary>
        private bool ShowFillImageRadialProperties()
        {
            return Image && Image.sprite && imageType == Image.Type.Filled
                && (filledMethod == Image.FillMethod.Radial90 || filledMethod == Image.FillMethod.Radial180 || filledMethod == Image.FillMethod.Radial360);
        }
        private bool ShowPreserveAspectRatioProperty()
        {
            return Image && Image.sprite && (imageType == Image.Type.Simple || imageType == Image.Type.Filled);
        }
        private bool ShowUsePivotProperty()
        {
            if(Image)
            {
                return false;
            }
            return ShowPreserveAspectRatioProperty();
        }
        #endregion

        #region Image/Graphic Variables
        protected Image Image
        {
            get
            {
                // Looked up lazily and cached in the image field; it may be null until
                // SetImageProperties adds one.
                return this.GetComponentIfNull(ref image);
            }
        }
        public Graphic ImageGraphic
        {
            get
            {
                // Reading the graphic first reapplies all serialized settings to it.
                ToggleImage();
                return imageGraphic;
            }
        }
        #endregion
        /// <summary>
        /// Written to the graphic's color by SetGraphicProperties; the white default leaves the
        /// sprite untinted.
        /// </summary>
        [UnityEngine.SerializeField]
        private Color color = Color.white;

        #region Image Properties
        [Indent(1), ShowIf(nameof(ShowFillImageProperties)), SerializeField]
        private Image.FillMethod filledMethod = Image.FillMethod.Radial360;
        [Indent(1), ShowIf(nameof(ShowFillImageProperties)), ShowIf(nameof(ShowFillImageRadialProperties)), SerializeField]
        private bool fillClockwise = true;
        #endregion

        [Space(10), SerializeField]
        private bool raycastTarget = true;

        [InlineEditor, Space(10), SerializeField]
        private Sprite sourceImage;
        [ListDrawerSettings(Expanded = true), SerializeField]
        private Sprite[] imageStates;
        [SerializeField]
        private Material material;

        [SerializeField, HideIf(nameof(IsSpriteNull))]
        [ValidateInput(nameof(ValidateSlicedImageType), "This Image doesn't have a border.", InfoMessageType.Warning)]
        private Image.Type imageType;

        /// <summary>
        /// Index into the labels from FillValuesFunction; its meaning depends on filledMethod, so
        /// changing the method can make the same number stand for a different side.
        /// </summary>
        [DelayedProperty, Indent(1), SerializeField, ValueDropdown(nameof(FillValuesFunction)), ShowIf(nameof(ShowFillImageProperties))]
        private int fillOrigin = 0;
        /// <summary>
        /// Amount of the fill
        /// </summary>
        [Indent(1), Range(0f, 1f), SerializeField, ShowIf(nameof(ShowFillImageProperties))]
        private float fillAmount = 0.0f;

        [Indent(1), SerializeField, ShowIf(nameof(ShowPreserveAspectRatioProperty))]
        private bool preserveAspectRatio;
        
        [Indent(1), SerializeField, ShowIf(nameof(ShowUsePivotProperty))]
        private bool usePivot;

        private Image image = null;
        private Graphic imageGraphic;

        /// <summary>
        /// Adds an Image if none is cached, then copies the sprite and type. Aspect preservation is
        /// written only for the Simple and Filled types, and fill method, origin and amount only
        /// for Filled, so values left over from another type stay on the Image untouched.
        /// </summary>
        private void SetImageProperties()
        {
            this.AddComponentIfNull(ref image);
            image.sprite = sourceImage;
            image.type = imageType;
            if(imageType == Image.Type.Simple)
            {
                image.preserveAspect = preserveAspectRatio;
            }

            #region Filled Image
            if (imageType == Image.Type.Filled)
            {
                image.preserveAspect = preserveAspectRatio;
                image.fillMethod = filledMethod;
                image.fillOrigin = fillOrigin;
                image.fillAmount = fillAmount;
                // Horizontal and vertical fills have no direction, so fillClockwise is only
                // written for the radial methods.
                if (filledMethod != Image.FillMethod.Horizontal && filledMethod != Image.FillMethod.Vertical )
                {
                    image.fillClockwise = fillClockwise;
                }
            }
            #endregion
        }
        private void SetGraphicProperties()
        {
            imageGraphic.raycastTarget = raycastTarget;
            imageGraphic.material = material;
            imageGraphic.color = color;
        }

        private void RefreshProperties()
        {
            SetImageProperties();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ToggleImage();
        }

        [OnInspectorGUI]
        private void ToggleImage()
        {
            if (!Image)
            {
                SetImageProperties();
            }
            imageGraphic = Image;

            SetGraphicProperties();
            RefreshProperties();
        }
    }
}
