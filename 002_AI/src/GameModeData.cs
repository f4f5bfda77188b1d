/*
 * Asset type that pairs a GameMode value with an icon sprite, creatable from the editor's Create
 * Asset menu and read through IconSprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameModeData", menuName = "BellaRenData/Objects/GameModeData", order = 2)]
public class GameModeData : UGenBaseScriptableObject<GameMode>
{
    [SerializeField]
    private Sprite iconSprite;
    public Sprite IconSprite => iconSprite;
    public GameModeData(string debug, GameMode defaultType) : base(debug, defaultType)
    {
    }
}
