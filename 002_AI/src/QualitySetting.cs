/// <summary>
/// These are numbers that designers use to select different graphics quality standards.
/// The first two are old graphics setting levels, no longer used.
/// Fancy is the previous 'high' quality setting.
/// High is the current 'ultra' quality setting.
/// Admin is the quality level for Admin accounts - includes all polish FX, such as
/// wind blowing particles, grass tufts fading in, etc.
/// </summary>
public enum QualitySetting
{
	/// <summary>
	/// Explicit values because designers select levels by number; keep them stable.
	/// </summary>
	Low = 0,
	Medium = 1,
	High = 2,
	Fancy = 3,
	Admin = 4,
	/// <summary>
	/// Marks that no quality level has been chosen.
	/// </summary>
	Unspecified = 5,
}
