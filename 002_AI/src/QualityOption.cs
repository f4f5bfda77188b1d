/*
 * Applies the quality level held in index through GraphicsQualityManager.
 */
using UnityEngine;
using Photon.Pun;
using u;

public class QualityOption : MonoBehaviour {
    public int index { get; set; }

    public void UpdateQuality() {
        GraphicsQualityManager.UpdateQuality(index);
    }
}
