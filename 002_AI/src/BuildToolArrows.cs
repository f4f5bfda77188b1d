/*
 * Steps a highlight along the child arrows on a timer. Each step sets every arrow's alpha from how
 * far it sits behind a moving index, then advances that index. The index runs loopDelay steps past
 * the last arrow before wrapping to 0.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Animates the transparency of a set of arrow graphics.
/// </summary>
public class BuildToolArrows : MonoBehaviour
{
  public float animationSpeed;
  public int loopDelay;

  [Range(0,1)]
  public float minAlpha=0.1f;
  [Range(0,1)]
  public float maxAlpha=1f;

  private ArrowGraphic[] arrows;
  private int fullOpacityIndex = 0;

  void Awake()
  {
    // There is one slot per direct child, in hierarchy order, and each child is expected to carry
    // an ArrowGraphic.
    arrows = new ArrowGraphic[transform.childCount];
    int i = 0;
    foreach (Transform child in transform)
    {
      arrows[i++] = child.gameObject.GetComponent<ArrowGraphic>();
    }
  }

  void OnEnable()
  {
    // Unity stops running coroutines when the GameObject is deactivated, and each enable starts
    // the loop again from the kept index.
    StartCoroutine(animateArrows());
  }

  IEnumerator animateArrows()
  {
    while (true)
    {
      int i;

      for (i = 0; i < arrows.Length; i++)
      {
        float alpha;

        // Calculate transparency of arrow at i
        if (fullOpacityIndex < i || fullOpacityIndex - i >= arrows.Length)
        {
          alpha = minAlpha;
        }
        else
        {
          // With 4 arrows and index 2: arrow 1 gets 3/3 = 1, arrow 0 gets 2/3, and arrow 2 gets 0,
          // clamped up to minAlpha. Arrow 3 is ahead of the index and so also gets minAlpha. Once
          // the index passes the last arrow, the trail fades out over the delay steps.
          alpha = ((i - fullOpacityIndex + arrows.Length) % arrows.Length) / (arrows.Length - 1f);
          // Keeps the clamp valid when maxAlpha is set below minAlpha.
          float max = maxAlpha < minAlpha ? minAlpha : maxAlpha;
          alpha = Mathf.Clamp(alpha, minAlpha, max);
        }

        arrows[i].SetAlpha(alpha);
      }

      fullOpacityIndex = (fullOpacityIndex + 1) % (loopDelay + arrows.Length);
      yield return new WaitForSeconds(animationSpeed);
    }
  }
}
