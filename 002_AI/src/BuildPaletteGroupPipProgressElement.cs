/*
 * One pip of a progress row, which reads its active and inactive border and fill colours from the
 * BuildPaletteGroupPipProgress given to Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildPaletteGroupPipProgressElement : MonoBehaviour {
    [SerializeField] Image border;
    [SerializeField] Image fill;

    BuildPaletteGroupPipProgress pipProgress;

    public void SetActive(bool state) {
        // Before Init there are no colours to read, so the call is ignored.
        if(pipProgress == null) { return; }
        if(state) {
            border.color = pipProgress.activeColorDark;
            fill.color = pipProgress.activeColorLight;
        } else {
            border.color = pipProgress.inActiveColorDark;
            fill.color = pipProgress.inActiveColorLight;
        }
    }

    public void Init(BuildPaletteGroupPipProgress _pipProgress) {
        pipProgress = _pipProgress;
    }
}
