/*
 * Fades every UI Image, Graphic and TextMeshProUGUI under this object together by giving them one
 * shared alpha. Start caches the child components once, Update picks a target alpha each frame,
 * and SetColorAlpha writes it into the cached colors while keeping their RGB. The alpha comes from
 * three checks, in order: the left hand's grip, a HUD and game-state check that hides the group,
 * and the headset distance mapped through the inner and outer fade distances.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class ControllerInstructionsGroup : MonoBehaviour
{
    public ControllerInstructions.InstructionSet[] instructionSet;

    public float outerFadeInDistance;
    public float innerFadeInDistance;
    public bool useAlphaOverride = false;

    [Range(0f, 1f)] public float minAlphaOverride;

    /// <summary>
    /// Holds the last alpha applied. Starting at -1 lets the first call with any value from 0 to 1
    /// go through.
    /// </summary>
    float colorAlpha = -1f;

    /// <summary>
    /// This is the width of the fade band. Update only divides by it when inner &lt; distance &lt;=
    /// outer, so it is positive there; outer 3 and inner 1 give 2.
    /// </summary>
    public float fadeInRange
    {
        get
        {
            return outerFadeInDistance - innerFadeInDistance;
        }
    }

    List<Image> images;
    List<Graphic> graphics;
    List<TextMeshProUGUI> texts;

    /// <summary>
    /// Components are gathered once here, so children added later, or inactive at this point, are
    /// not faded.
    /// </summary>
    void Start()
    {
        images = new List<Image>();
        graphics = new List<Graphic>();
        texts = new List<TextMeshProUGUI>();

        images.AddRange(gameObject.GetComponentsInChildren<Image>());
        graphics.AddRange(gameObject.GetComponentsInChildren<Graphic>());
        texts.AddRange(gameObject.GetComponentsInChildren<TextMeshProUGUI>());
    }

    void Update()
    {
        if (NewtonVR.NVRPlayer.Instance.LeftHand.IsGripPressed())
        {
            SetColorAlpha(1);
        }
        else if (RecordingTools.showHud &&
            !NetworkManager.isPreLobby && !NetworkManager.isTutorial
            &&
            (GameStateManager.isStateLobby || GameStateManager.isStateDestruction))
        {
            SetColorAlpha(0);
        }
        else
        {
            GameObject headset = CameraManager.instance.gameObject;

            // Dividing by the headset's lossyScale.x keeps the thresholds in its local units: 4
            // world units at scale 2 counts as 2.
            float distance = UGen.Distance(transform.position, headset.transform.position) / headset.transform.lossyScale.x;

            float minAlpha = 0;
            if (useAlphaOverride)
            {
                minAlpha = minAlphaOverride;
            }
            else
            {
                float alphaLowInTutorialConstructionDjPhase = NetworkManager.isTutorial || GameStateManager.isStateConstruction
                    ? 0.25f
                    : 0;
                minAlpha = alphaLowInTutorialConstructionDjPhase;
            }

            if (distance > outerFadeInDistance)
            {
                //Fade Low Set

                SetColorAlpha(minAlpha);
            }
            else if (distance > innerFadeInDistance)
            {
                //Fade In

                float distanceFraction = (distance - innerFadeInDistance) / fadeInRange;

                // With inner 1, outer 3 and distance 2.5, the fraction is 0.75, which gives alpha
                // 0.25 unless minAlpha is higher.
                float alpha = Mathf.Max(minAlpha, 1 - distanceFraction);

                SetColorAlpha(alpha);
            }
            else
            {
                SetColorAlpha(1);
            }
        }
    }

    void SetColorAlpha(float alpha)
    {
        // Unchanged values return early, so the colors are not rewritten every frame.
        if (colorAlpha == alpha)
        {
            return;
        }

        colorAlpha = alpha;

        foreach (Image image in images)
        {
            Color c = image.color;
            image.color = new Color(c.r, c.g, c.b, alpha);
        }

        foreach (Graphic graphic in graphics)
        {
            Color c = graphic.color;
            graphic.color = new Color(c.r, c.g, c.b, alpha);
        }

        foreach (TextMeshProUGUI text in texts)
        {
            Color c = text.color;
            text.color = new Color(c.r, c.g, c.b, alpha);
        }
    }
}
