/*
 * Holds a GameMode value on a Toggle object; OnEnable does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleFilter : MonoBehaviour
{
	public GameMode gameMode;

	private void OnEnable() 
	{

    }
}
