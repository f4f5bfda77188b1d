/*
 * Shows the local player's dash cooldown as a row of ticks on a canvas held in front of the
 * camera. Start parents the marker under the camera at a fixed offset. LateUpdate hides the canvas
 * and resets the tick colors once the cooldown is over or no local player exists. Otherwise it
 * faces the camera and recolors the tick that matches the remaining time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using u;

public class DashCooldownMarker : MonoBehaviour
{
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public DashCooldownMarkerComponents components;

    List<Graphic> tickGraphics;

    void Start()
    {
        transform.SetParent(CameraManager.instance.transform);
        transform.localPosition = new Vector3(0f, -.5f, 1f);

    }

    void LateUpdate()
    {
        if (!RecordingTools.showHud)
        {
            components.canvas.gameObject.SetActive(false);
            return;
        }

        PlayerCharacter localPlayer = PlayerCharacter.localInstance;
        if (!localPlayer || Time.time > localPlayer.chargeCooldownEnd)
        {
            components.canvas.gameObject.SetActive(false);
            ResetColors();
            return;
        }
        else
        {
            components.canvas.gameObject.SetActive(true);
        }

        transform.rotation = Geometry.FaceCamera(transform.position);

        // Ticks are children named "1" to "10". With half the cooldown left, floor(0.5 * 10.99) +
        // 1 = 6. A full cooldown gives 11, which is skipped. Recolored ticks keep endColor until
        // ResetColors runs.
        int performedTick = Mathf.FloorToInt((localPlayer.chargeCooldownEnd - Time.time) / PlayerCharacter.chargeCooldownDuration * 10.99f) + 1;
        if (performedTick < 11)
            components.ticks.Find(performedTick.ToString()).GetComponent<Graphic>().color = endColor;
    }

    public void ResetColors()
    {
        Graphic[] graphics = components.ticks.GetComponentsInChildren<Graphic>();
        foreach (Graphic g in graphics)
            g.color = startColor;
    }

}

[System.Serializable]
public class DashCooldownMarkerComponents
{
    public Transform canvas;
    public Transform ticks;
}
