/// <summary>
/// Actions a banner can trigger, from Close at 0 through opening various screens.
/// </summary>
public enum EventBannerAction
{
	Close,
	OpenAvatar,
	OpenHomeBase,
	OpenQuickmatch,
	OpenDeathmatch,
	OpenPlayground,
	OpenGizmo,
	OpenBuild,
	OpenFF
}
