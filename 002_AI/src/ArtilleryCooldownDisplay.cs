/*
 * Colors a row of 11 tick images to show a SuperArtillery's heat, placed just in front of the
 * camera, and only for the artillery of the local player. Awake finds the artillery on the parent
 * and the "Ticks" child. Each LateUpdate checks the owner, moves the display and turns it to face
 * the camera, then picks the fill or cooldown color depending on isInCooldown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtilleryCooldownDisplay : MonoBehaviour
{
    private SuperArtillery artillery;
    private PlayerCharacter pc;

    private Transform ticks;
    private const int tickCount = 11;

    public Color fillColor = Color.white;
    public Color cooldownColor = Color.white;
    public Color endColor = Color.white;

    private void Awake()
    {
        artillery = transform.parent.GetComponent<SuperArtillery>();
        ticks = transform.Find("Ticks");
    }

    private void LateUpdate()
    {
        pc = PlayerCharacter.localInstance;
        
        // For another player's artillery the display switches itself off. Once inactive its
        // LateUpdate no longer runs, so it does not turn itself back on.
        if (artillery.transform.parent.GetComponent<PlayerCharacter>() != pc)
        {
            gameObject.SetActive(false);
            return;
        }

        transform.rotation = u.Geometry.FaceCamera(transform.position);

        UpdatePosition();
        UpdateTicks();
    }

    private void UpdateTicks()
    {
        if (artillery.isInCooldown)
        {
            UpdateCooldownTicks();
        }
        else
        {
            UpdateFillTicks();
        }
    }

    private void UpdateFillTicks()
    {
        // Heat is divided by 4, clamped to 0..1, scaled by 10.99 and rounded up, giving 0 to 11
        // lit ticks. For example, heat 2 gives 0.5 × 10.99 = 5.495, which rounds up to 6. Ticks
        // from index 6 on get endColor.
        var tickCount = Mathf.CeilToInt(Mathf.Clamp(artillery.heat / 4f, 0f, 1f) * 10.99f);

        for (var i = 0; i < ArtilleryCooldownDisplay.tickCount; i++)
        {
            var clr = tickCount <= i ? endColor : fillColor;
            // Tick children are found by name, so they must be named "0" to "10".
            var image = ticks.Find(i.ToString()).GetComponent<Graphic>();
            image.color = clr;
        }
    }

    private void UpdateCooldownTicks()
    {
        var tickCount = Mathf.CeilToInt(Mathf.Clamp(artillery.heat / 4f, 0f, 1f) * 10.99f);

        for (var i = 0; i < ArtilleryCooldownDisplay.tickCount; i++)
        {
            var clr = tickCount <= i ? endColor : cooldownColor;
            var image = ticks.Find(i.ToString()).GetComponent<Graphic>();
            image.color = clr;
        }
    }

    private void UpdatePosition()
    {
        // Places the display 1 unit ahead of the camera and 0.5 below it, in camera space.
        transform.position = CameraManager.instance.transform.TransformPoint(0f, -0.5f, 1.0f);
        transform.rotation = u.Geometry.FaceCamera(transform.position);
    }
}
