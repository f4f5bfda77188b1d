/*
 * Exposes Initialized as a constant false and holds no state.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using ForceUpdate = System.Collections.IEnumerator;


[DisallowMultipleComponent]
class SteamManager : UnityEngine.MonoBehaviour {
	public const  bool Initialized = false;
}
