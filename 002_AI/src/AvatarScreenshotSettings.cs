/*
 * Inspector record that pairs one avatar item with how it is photographed: a camera setup for its
 * category screenshot, then separate male and female screenshot settings and color settings.
 * ReadOnly blocks edits in the Odin inspector only; code can still assign the public fields.
 */
using System;
using Daldatec.Catalog;
using Sirenix.OdinInspector;

[InlineProperty]
[ReadOnly]
[Serializable]
public struct AvatarScreenshotSettings
{
	public AvatarItemData AvatarItemData;

	[HideLabel]
	[Title("Category Screenshot Camera Settings", Bold = false, HorizontalLine = false)]
	[ListDrawerSettings(Expanded = true)]
	public ScreenshotCameraSettings CategoryScreenshotCameraSettings;

	[HideLabel]
	[Title("Male Avatar Screenshot Settings", Bold = false, HorizontalLine = false)]
	[ListDrawerSettings(Expanded = true)]
	public ScreenshotSettings MaleAvatarScreenshotSettings;

	[HideLabel]
	[Title("Female Avatar Screenshot Settings", Bold = false, HorizontalLine = false)]
	[ListDrawerSettings(Expanded = true)]
	public ScreenshotSettings FemaleAvatarScreenshotSettings;

	[HideLabel]
	[Title("Male Avatar Color Settings", Bold = false, HorizontalLine = false)]
	public ScreenshotAvatarColorSettings MaleAvatarColorSettings;

	[HideLabel]
	[Title("Female Avatar Color Settings", Bold = false, HorizontalLine = false)]
	public ScreenshotAvatarColorSettings FemaleAvatarColorSettings;
}
