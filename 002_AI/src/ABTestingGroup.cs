/// <summary>
/// Explicit values keep each test group's stored number fixed if members are reordered.
/// </summary>
public enum ABTestingGroup
{
	Undefined = -100,
	OldUsers = -10,
	GroupA = 60,
	GroupB = 61,
	GroupC = 62,
	GroupD = 63,
	Group30or60min = 64,
	Group60min = 65
}
