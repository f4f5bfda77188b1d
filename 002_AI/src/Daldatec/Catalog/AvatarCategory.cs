/*
 * Numbers the avatar item categories: None is 0, and Body through RoleplaySets count up from 1 to
 * 16.
 */
namespace Daldatec.Catalog
{
	public enum AvatarCategory : int
	{
		None = 0,
		Body,
		Hat,
		Face,
		Shoe,
		Top,
		Bottom,
		Accessory,
		Backpack,
		Hair,
		FacialHair,
		Hands,
		Jewelry,
		Dress,
		HatFF,
		TopFF,
		RoleplaySets
	}
}
