/*
 * Fills the seven stat rows of a block's palette panel and chooses which rows are shown.
 * Durability and weight come from the arguments. The other five come from the stats block and fall
 * back to 0 when it is null, which each row shows as "+0" and greys out.
 */
using UnityEngine;
using EvviNex;
using TMPro;
using UnityEngine.UI;

public class BuildPaletteBlockStatsController : MonoBehaviour
{
    [SerializeField] BuildPaletteBlockStatsElement statDurability;
    [SerializeField] BuildPaletteBlockStatsElement statMight;
    [SerializeField] BuildPaletteBlockStatsElement statAcceleration;
    [SerializeField] BuildPaletteBlockStatsElement statTopSpeed;
    [SerializeField] BuildPaletteBlockStatsElement statHandling;
    [SerializeField] BuildPaletteBlockStatsElement statWeight;
    [SerializeField] BuildPaletteBlockStatsElement statSupportedWeight;

    public void SetBlockStats(GizmoStatsBlockData _stats, float durability, float mass)
    {
        statDurability.SetStatValue(durability);
        statWeight.SetStatValue(mass);
        statMight        .SetStatValue(_stats == null ? 0 : _stats[GizmoStatType.Might]);
        statAcceleration .SetStatValue(_stats == null ? 0 : _stats[GizmoStatType.Acceleration]);
        statTopSpeed     .SetStatValue(_stats == null ? 0 : _stats[GizmoStatType.TopSpeed]);
        statHandling     .SetStatValue(_stats == null ? 0 : _stats[GizmoStatType.Handling]);
        statSupportedWeight.SetStatValue(_stats == null ? 0 : _stats[GizmoStatType.SupportedMass]);
    }

    /// <summary>
    /// With useAll false, only durability and weight stay visible. With useAll true, Might shows
    /// for non-engines and SupportedWeight for engines, while acceleration, top speed and handling
    /// show for both. For example, an engine hides Might.
    /// </summary>
    public void ToggleStatsGroup(bool useAll, bool isEngine=false){
        statMight.gameObject.SetActive(useAll);
        statAcceleration.gameObject.SetActive(useAll);
        statTopSpeed.gameObject.SetActive(useAll);
        statHandling.gameObject.SetActive(useAll);
        statSupportedWeight.gameObject.SetActive(useAll);
        if(useAll){
            statMight.gameObject.SetActive(!isEngine);
            statSupportedWeight.gameObject.SetActive(isEngine);
        }
    }
}
