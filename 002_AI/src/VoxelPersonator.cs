/// <summary>Voxel NPC personas built from avatar outfit presets.</summary>
public static class VoxelPersonator
{
    /// <summary>Preset body type bytes (AvatarOutfitData.GetBodyType): the small frame is the curvy body.</summary>
    public static class BodyType
    {
        public const byte Small = (byte)global::BodyType.Curvy;
    }
}
