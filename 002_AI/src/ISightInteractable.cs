/// <summary>Marks an object the player can pick by looking at it from sight range (NVRHand).</summary>
public interface ISightInteractable
{
}
