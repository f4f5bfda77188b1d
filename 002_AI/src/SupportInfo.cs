/*
 * GetInfo always returns GetMobileInfo's result, which fills SupportDetails from SystemInfo's
 * device model and OS, CurrentVersion.version and the logged-in user's ugid as a string.
 */
using UnityEngine;


public static class SupportInfo
{
	public static void DumpSystemInfo() {
	}

	private static void Dump<T>(string label, T s) {
		Debug.LogError(label + ": " + s);
	}
		
	public static SupportDetails GetInfo() {
		return GetMobileInfo();
	}

	private static SupportDetails GetMobileInfo() {
		return new SupportDetails {
			deviceModel = SystemInfo.deviceModel,
			deviceOS = SystemInfo.operatingSystem,
			appVersion = CurrentVersion.version,
			uGenID = LoginManager.user.ugid.ToString()
		};
	}
	private static SupportDetails GetPCInfo() {
		return default;
	}
}
