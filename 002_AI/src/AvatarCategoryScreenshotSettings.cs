/*
 * Screenshot camera settings for one DollParts category, kept separately for male and female
 * avatars so each body can be framed differently. Odin draws each set inline under its own title.
 */
using System;
using Daldatec.Catalog;
using Sirenix.OdinInspector;

[InlineProperty]
[Serializable]
public struct AvatarCategoryScreenshotSettings
{
	public DollParts AvatarDollPartCategory;

	[HideLabel]
	[Title("Male Category Camera Settings", Bold = false, HorizontalLine = false)]
	[ListDrawerSettings(Expanded = true)]
	public ScreenshotCameraSettings MaleCategoryScreenshotCameraSettings;

	[HideLabel]
	[Title("Female Category Camera Settings", Bold = false, HorizontalLine = false)]
	[ListDrawerSettings(Expanded = true)]
	public ScreenshotCameraSettings FemaleCategoryScreenshotCameraSettings;
}
