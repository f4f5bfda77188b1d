/// <summary>Placed in a Backyard Brawl level where its boss baddies spawn.</summary>
public class BossSpawnMarker : SingleMonoBehaviour<BossSpawnMarker>
{
}
