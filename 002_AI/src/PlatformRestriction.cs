/*
 * On Start and on every OnEnable, the component keeps its GameObject active only when (PC and pc)
 * or (VR and vr) holds, since & binds tighter than ||.
 */
using UnityEngine;

public class PlatformRestriction : MonoBehaviour
{
	public bool vr = true;
	public bool pc = true;

	void Start() {
		SetVisibility();
	}
	
	void OnEnable() {
		SetVisibility();
	}

	private void SetVisibility() {
		bool visible = u.Platform.currentIsPC & pc || u.Platform.currentIsVR & vr;
		gameObject.SetActive(visible);
	}
}
