/*
 * Editor-creatable asset that groups GameModeData entries keyed by GameMode; it declares nothing
 * beyond its base class.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameModeDataCollection", menuName = "BellaRenData/Collections/GameModeDataCollection", order = 2)]
public class GameModeDataCollection : UGenBaseDataCollectionObject<GameModeData, GameMode>
{

}
