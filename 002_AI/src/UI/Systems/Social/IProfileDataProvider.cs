/*
 * Contract for anything that can hand out a profile's ProfileData through a property.
 */
using EvviNex.UI;
using UnityEngine;

namespace UI.Systems.Social
{
	internal interface IProfileDataProvider
	{
		Profile.ProfileData profileData { get; }
	}
}
