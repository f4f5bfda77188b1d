/// <summary>
/// Extension that is true only for a non-null player that is the same object as
/// PlayerCharacter.localInstance.
/// </summary>
public static class PlayerHelpers
{
    public static bool IsLocalPlayer(this PlayerOrAi me)
    {
        return UGen.IsNotNull(me) && ReferenceEquals(me, PlayerCharacter.localInstance);
    }
}
