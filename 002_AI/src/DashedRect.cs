using UnityEngine;

/// <summary>The minimap's dashed outline of the level bounds (drawn by its own Image in the scene).</summary>
public class DashedRect : MonoBehaviour
{
}
