/*
 * Holds references to a countdown's polygon progress bar, its fill and text.
 */
using TMPro;
using EvviNex.UI;
using UnityEngine;

public class RestartCountdown : MonoBehaviour
{
    public Polygon progressBarPoly;
    public PolygonGraphicFill progressBarFill;
    public TextMeshProUGUI text;
}
