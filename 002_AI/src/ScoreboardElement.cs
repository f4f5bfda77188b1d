/*
 * One team's score badge. It sets its fill color and its optional border color, prints an integer
 * score, and pins itself to a normalized point of its parent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreboardElement : MonoBehaviour {
    [SerializeField] TextMeshProUGUI scoreLabel = null;

    [SerializeField] Graphic scoreBG = null;
    [SerializeField] Graphic scoreBorder = null;

    public void SetColor(Color c) {
        scoreBG.color = c;
        if (scoreBorder != null) {
            scoreBorder.color = c;
        }    
    }
    
    public void SetScore(int score) {
        scoreLabel.SetText(score.ToString());
    }

    /// <summary>
    /// Anchors and pivot all get the same normalized point, so (1, 1) places the badge's top-right
    /// corner on its parent's top-right corner.
    /// </summary>
    public void SetPosition(Vector2 pos)
    {
        var t = transform as RectTransform;
        t.anchorMax = pos;
        t.anchorMin = pos;
        t.pivot = pos;
    }
}
