namespace u {

using UnityEngine;

/// <summary>What kind of device the game runs on.</summary>
public static class Platform {
	public static bool currentIsVR => global::CameraManager.isVR;
	public static bool currentIsMobile => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	public static bool currentIsPC => !currentIsMobile && !currentIsVR;
}

}
