/*
 * Inspector-authored asset holding an enhancement's icon, title and multi-line description.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Enhancement")]
public class EnhancementData : ScriptableObject
{
    public Sprite rasterIcon;
    public string title;
    [TextArea(3, 3)]
    public string description;
}
