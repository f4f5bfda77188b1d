/// <summary>
/// Internal enum of five social platforms, numbered 0 to 4.
/// </summary>
internal enum SocialPlatform
{
	Facebook,
	Twitter,
	Instagram,
	Snapchat,
	Discord
}
