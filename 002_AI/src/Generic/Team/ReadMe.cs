/*
 * Adds a free-text notes field to a GameObject, shown in the inspector below an Odin info box.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Generic.Team
{
    internal sealed class ReadMe : MonoBehaviour
    {
#pragma warning disable 0414
        [InfoBox("This script is to be used to convey the details of objects constructed using multiple components in unitys inspector. Spefically for objects that are largely built with the use of Unity Events.", InfoMessageType.Info)]
        [SerializeField, Multiline(6)]
        private string _details;
#pragma warning restore 0414
    }
}
