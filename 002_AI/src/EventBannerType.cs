/*
 * A banner shows either a single item or a rotation.
 */
using System;

public enum EventBannerType
{
	Single,
	Rotation
}
