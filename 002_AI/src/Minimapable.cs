/*
 * Holds a map symbol type, colour and static flag for its GameObject, and on enable and disable
 * toggles the linked minimap element when one is set.
 */
using u;
using UnityEngine;
using AI.Core;

/// <summary>
/// Flags a gameObject to be displayed on the minimap.
/// </summary>
public class Minimapable : MonoBehaviour
{

    [SerializeField] private MapSymbol _type;
    [SerializeField] private Color _color = Color.cyan;
    [SerializeField] private bool _isStatic;

    private MinimapElement minimapElement;
    
    
    private void Awake()
    {
        TryRegister();
    }

    private void OnEnable()
    {
        // Awake and OnEnable both call TryRegister, so it runs twice on first activation.
        TryRegister();
        minimapElement?.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        minimapElement?.gameObject.SetActive(false);
    }

    private void TryRegister()
    {
    }
}
