/*
 * MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;

public class UGenBaseDataObject : MonoBehaviour 
{
	void Start () {
		
	}
	
	void Update () {
		
	}

}
