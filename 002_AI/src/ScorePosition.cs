/// <summary>
/// Score position for showing the score in the correct place of the screen
/// </summary>
public enum ScorePosition
{
	North,
	West,
	East,
	South
}
