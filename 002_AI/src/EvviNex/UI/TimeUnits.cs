/*
 * Units of time from milliseconds up to years, listed in increasing size.
 */
namespace EvviNex.UI
{
	public enum TimeUnits
	{
		Milliseconds,
		Seconds,
		Minutes,
		Hours,
		Days,
		Weeks,
		Months,
		Years,
	}
}
