using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Before leaving the gizmo workshop: a gizmo needs a steering wheel, an engine and wheels or a
/// propeller. ValidateGizmoStats opens this alert listing what is missing and answers false.
/// </summary>
public class GizmoMissingPartsAlert : SingleWindow<GizmoMissingPartsAlert>
{
    [SerializeField] private TextMeshProUGUI missingPartsText;

    public bool ValidateGizmoStats()
    {
        var cgsm = SingleMonoBehaviour<ConstructionGameStateManager>.instance;
        if (!SaveLoadManager.isLevelGizmo || cgsm == null) return true;
        var stats = cgsm.GetGizmoStats();
        var missing = new List<string>();
        if (!stats.HasSteeringWheelBlock) missing.Add("Steering Wheel");
        if (!stats.HasEngineBlock) missing.Add("Engine");
        if (!stats.HasWheelOrPropeller) missing.Add("Wheels or Propeller");
        if (missing.Count == 0) return true;
        if (missingPartsText != null) missingPartsText.SetText("Your Gizmo is missing:\n" + string.Join("\n", missing));
        Push();
        return false;
    }
}
