// Stand-in for the Unity engine: LayerMask and the layer name table (the host may set names).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        static LayerMask() => ResetNames();
        internal static void ResetNames() { Array.Clear(names); names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int NameToLayer(string layerName) { if (string.IsNullOrEmpty(layerName)) return -1; return Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }
}
