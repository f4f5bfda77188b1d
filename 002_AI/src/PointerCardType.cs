/// <summary>
/// Type of pointer card involved in a local card interation.
/// </summary>
public enum PointerCardType : int
{
	Selfie,
}
