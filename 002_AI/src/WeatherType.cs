/*
 * Weather kinds, with None first, so a default value means no weather.
 */
#undef TIME_TRIAL

enum WeatherType
{
	None,
	Rain,
	Snow
}
