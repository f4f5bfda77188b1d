/// <summary>
/// Game locales. A no-region locale represents strings that are shared
/// across multiple regions (e.g. en, pt, fr).
/// </summary>
public enum Locale
{
	en, // en-*
}
