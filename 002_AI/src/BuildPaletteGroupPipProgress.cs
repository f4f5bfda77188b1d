/*
 * Shows progress as a row of pips. InitPips shows the first total pips and hands each one this
 * component for its colours, and UpdatePipProgress marks the pips below the progress value as
 * active.
 */
using UnityEngine;

public class BuildPaletteGroupPipProgress : MonoBehaviour { 
    public Color activeColorDark;
    public Color activeColorLight;
    public Color inActiveColorDark;
    public Color inActiveColorLight;

    [SerializeField] BuildPaletteGroupPipProgressElement[] pips;
    int pipCount;

    public void UpdatePipProgress(int progress) {
        // Progress 2 marks pips 0 and 1 active and every later pip inactive.
        for(int a = 0; a < pips.Length; a++) {
            pips[a].SetActive(a < progress);
        }
    }

    public void InitPips(int total) {
        pipCount = total;
        for(int a = 0; a < pips.Length; a++) {
            if(a < total) {
                pips[a].gameObject.SetActive(true);
                pips[a].Init(this);
            } else {
                pips[a].gameObject.SetActive(false);
            } 
        }
    }

} 
