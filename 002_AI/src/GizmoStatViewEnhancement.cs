/*
 * One enhancement badge in the stat view: Populate always sets the icon sprite, and sets the text
 * only when a label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

internal sealed class GizmoStatViewEnhancement : MonoBehaviour
{
    [SerializeField] private Components _components;

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TMPro.TextMeshProUGUI label;
        [SerializeField] internal Image icon;
    }

    internal void Populate(Sprite sprite, string text)
    {
        _components.icon.sprite = sprite;
        if(_components.label != null)
        {
            _components.label.text = text;
        }
    }
}
