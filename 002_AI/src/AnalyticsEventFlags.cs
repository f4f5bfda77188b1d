/*
 * Bit flags for analytics events, combined with bitwise OR.
 */
using System;

[Flags]
public enum AnalyticsEventFlags
{
	None = 0,
	shareWithAppFlyer = 1,
	onlyOnce = 2
}
