/*
 * Adds a style tag, set in the inspector, to the base UI behaviour and exposes it read-only
 * through StyleTag.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvviNex.UI
{
    public abstract class BellaRenUIElement : BellaRenUIBaseBehaviour
    {
        [SerializeField] protected BellaRenStyleTag styleTag = null;

        public BellaRenStyleTag StyleTag => styleTag;
    }
}
