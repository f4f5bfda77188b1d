using EvviNex.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvviNex
{
    /// <summary>A UI kit element wrapping the Unity Toggle on the same object.</summary>
    [RequireComponent(typeof(Toggle))]
    public class UGenToggle : BellaRenUIElement
    {
        private Toggle toggle;
        public Toggle Toggle => this.GetComponentIfNull(ref toggle);
    }
}
