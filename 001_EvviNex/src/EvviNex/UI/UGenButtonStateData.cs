/*
 * Holds the serializable settings for one button state, plus the sound lookup used when that state
 * plays. UGenButtonStateData groups image, text, sound, animation and state data with flags that
 * show or hide their inspector groups. Its Inherit methods overwrite parts of the state from
 * another state's data. UGenSoundData resolves a sound name and hands it to MasterAudio.
 */
using EvviNex.TRoutines;
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;

namespace EvviNex.UI
{
    [Serializable]
    public struct UGenButtonStateData
    {
        public const string ImageSettingsTitle = "Image Settings";
        public const string TextSettingsTitle = "Text Settings";
        public const string SoundSettingsTitle = "Sound Settings";
        public const string AnimationSettingsTitle = "Animation Settings";
        public const string StateSettingsTitle = "State Settings";

        public UGenButtonState InheritedButtonState;
        public UGenButtonState ButtonState;

        [Indent(1)]
        public bool UsesText;
        [Indent(1)]
        public bool UsesSound;
        [Indent(1)]
        public bool UsesAnimation;


        [Indent(1), HideLabel, BoxGroup(ImageSettingsTitle), SerializeField]
        public UGenImageData ImageData;
        /// <summary>
        /// The text, sound and animation groups appear in the inspector only while their Uses flag
        /// is true; the data stays serialized either way.
        /// </summary>
        [Space, Indent(1), ShowIf(nameof(UsesText)), HideIf(nameof(UsesText), false), HideLabel, BoxGroup(TextSettingsTitle), SerializeField]
        public UGenTextData TextData;
        [Space, Indent(1), ShowIf(nameof(UsesSound)), Indent(1), HideLabel, BoxGroup(SoundSettingsTitle), SerializeField]
        public UGenSoundData SoundData;
        [Space, Indent(1), ShowIf(nameof(UsesAnimation)), HideLabel, BoxGroup(AnimationSettingsTitle), SerializeField]
        public UGenAnimationData AnimationData;
        [Indent(1),HideLabel, BoxGroup(StateSettingsTitle), SerializeField]
        public UGenStateData StateData;

        /// <summary>
        /// The source's ButtonState is stored in InheritedButtonState, while this state's own
        /// ButtonState is left unchanged; every other field and flag is overwritten.
        /// </summary>
        public void CopyUGenButtonStateData(UGenButtonStateData newButtonStateData)
        {
            InheritedButtonState = newButtonStateData.ButtonState;
            ImageData = newButtonStateData.ImageData;
            TextData = newButtonStateData.TextData;
            SoundData = newButtonStateData.SoundData;
            AnimationData = newButtonStateData.AnimationData;
            StateData = newButtonStateData.StateData;
            UsesText = newButtonStateData.UsesText;
            UsesSound = newButtonStateData.UsesSound;
            UsesAnimation = newButtonStateData.UsesAnimation;
        }
        /// <summary>
        /// Because this is a struct, these methods change the instance they are called on; if
        /// called on a copy, such as an array element read into a local, the change does not reach
        /// the stored state.
        /// </summary>
        public void InheritAllButtonSettings(UGenButtonStateData newData)
        {
            CopyUGenButtonStateData(newData);
        }
        public void InheritButtonImageSettings(UGenImageData newImageData)
        {
            ImageData = newImageData;
        }

        public void InheritButtonTextSettings(UGenTextData newTextData)
        {
            TextData = newTextData;
        }
        public void InheritButtonSoundSettings(UGenSoundData newSoundData)
        {
            SoundData = newSoundData;
        }
        public void InheritButtonAnimationSettings(UGenAnimationData newAnimationData)
        {
            AnimationData = newAnimationData;
        }
        public void InheritButtoStateSettings(UGenStateData newStateData)
        {
            StateData = newStateData;
        }
    }

    [Serializable]
    public struct UGenSoundData
    {
        /// <summary>
        /// Indexed by the integer value of ButtonSound.Sound, so that enum's values must fall
        /// within 0 to 3 to match these four names.
        /// </summary>
        public static readonly string[] SoundStrings = new string[]
        {
            "click","buyCredits", "enterCreditShop", "UseEmoji"
        };

        public ButtonSound.Sound ClickSound;
        public string CustomSound;

        public void PlaySound()
        {
            int soundIndex = (int)ClickSound;
            string customSound = CustomSound;
            // A non-empty CustomSound takes priority; otherwise the enum picks the name, e.g.
            // ClickSound with value 1 plays "buyCredits".
            MasterAudio.PlaySoundAndForget(customSound.IsNullOrEmpty() ? SoundStrings[soundIndex] : customSound);
        }
    }
}
