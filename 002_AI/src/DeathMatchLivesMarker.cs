/*
 * Shows the local player's lives as child graphics and refreshes them whenever ScoreManager raises
 * scoreOrLivesChanged while the marker is enabled. Awake caches the graphics, and OnEnable and
 * OnDisable add and remove the handler. Update switches the object off during a match, which also
 * unsubscribes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeathMatchLivesMarker : MonoBehaviour
{
    public float zDistance = -.02f;

    public bool debug = false;

    List<Graphic> lives;

    void Awake()
    {
        BuildLives();
    }


    void BuildLives()
    {
        lives = new List<Graphic>(transform.GetComponentsInChildren<Graphic>());
    }

    void OnEnable()
    {
        ScoreManager.scoreOrLivesChanged += UpdateLives;
    }

    void OnDisable()
    {
        ScoreManager.scoreOrLivesChanged -= UpdateLives;
    }

    void Update()
    {
        if (NetworkManager.isMatch)
        {
            gameObject.SetActive(false);
        }
    }

    public void UpdateLives()
    {
        if (lives == null)
            return;

        PlayerCharacter player = PlayerCharacter.localInstance;
        if (!player)
            return;

        // This counts lives lost out of three, and that many graphics at the end of the list are
        // dimmed. With three graphics and one life left, enabledLives is 2, so the first stays
        // white and the other two get alpha 0.15.
        int enabledLives = 3 - player.livesLeft;
        int currentLife = lives.Count - 1;

        Color startingColor = ColorManager.colorMap["white"];

        foreach (Graphic g in lives)
        {
            if (currentLife < enabledLives)
            {
                g.color = startingColor.ReplaceAlpha(.15f);
                // Under simulateVR, dimmed lives are set back to their xy() position, while lit
                // ones are offset by zDistance through _00x().
                if (SingleMonoBehaviour<UIManager>.instance.simulateVR)
                {
                    g.transform.localPosition = g.transform.localPosition.xy();
                }
            }
            else
            {
                g.color = startingColor;
                if (SingleMonoBehaviour<UIManager>.instance.simulateVR)
                {
                    g.transform.localPosition = (Vector3)g.transform.localPosition.xy() + (zDistance)._00x();
                }
            }

            currentLife--;
        }
    }
}
