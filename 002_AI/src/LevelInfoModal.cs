using UnityEngine;

/// <summary>The build index's level details popup (a LevelInfoPanel set up by the scene).</summary>
public class LevelInfoModal : MonoBehaviour
{
}
