/*
 * Wraps one symbol variant of a minimap icon: visibility switches the whole child object,
 * ToggleGraphics switches only its two graphics, and SetColor tints the primary graphic alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinimapSubelement : MonoBehaviour
{
    [SerializeField] private Graphic backgroundGraphic;
    [SerializeField] private Graphic primaryGraphic;

    public void SetColor(Color _color)
    {
        primaryGraphic.color = _color;
    }

    public void SetVisibility(bool _show)
    {
        gameObject.SetActive(_show);
    }

    public void ToggleGraphics(bool _show)
    {
        backgroundGraphic.enabled = _show;
        primaryGraphic.enabled = _show;
    }
}
