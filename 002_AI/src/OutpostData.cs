/*
 * Asset holding data keyed by one OvermapOutpostType; the constructor passes its debug label and
 * type to the generic base.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OutpostData", menuName = "BellaRenData/Objects/OutpostData", order = 0)]
public class OutpostData : UGenBaseScriptableObject<OvermapOutpostType>
{
    #region Public Methods
    public OutpostData(string debug, OvermapOutpostType defaultType) : base(debug, defaultType)
    {
    }
    #endregion
}
