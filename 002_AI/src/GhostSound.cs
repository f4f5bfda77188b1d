/*
 * Ramps an AudioSource's pitch and volume up while the right mouse button is held, and back down
 * otherwise. This only happens while the local player is a ghost or debug is set.
 */
using UnityEngine;

public class GhostSound : MonoBehaviour
{
	public float minVolume;

	public float minPitch = 0.5f;

	public float maxPitch = 1.5f;

	public float pitchDelta = 1f;

	public float maxVolume = 1f;

	public float volumeDelta = 1f;

	public AudioSource sound;

	public bool debug;

	private float modifier;

	private void Update()
	{
		PlayerCharacter localInstance = PlayerCharacter.localInstance;
		if (!debug && (localInstance==null||!localInstance.isGhost))
		{
			return;
		}
		if (Input.GetMouseButton(1))
		{
			if (sound.pitch < maxPitch)
			{
				modifier = 0f;
				sound.pitch += PlayerLoopManager.fixedDeltaTime * pitchDelta;
			}
			else
			{
				// At maximum pitch, the pitch wobbles by up to 0.005 per frame along a sine whose
				// phase advances by π/2 times the step each frame.
				modifier += PlayerLoopManager.fixedDeltaTime * Mathf.PI / 2f;
				sound.pitch += Mathf.Sin(modifier) * 0.005f;
			}
			if (sound.volume < maxVolume)
			{
				sound.volume += PlayerLoopManager.fixedDeltaTime * volumeDelta;
			}
		}
		else
		{
			if (sound.pitch > minPitch)
			{
				sound.pitch -= PlayerLoopManager.fixedDeltaTime * pitchDelta;
			}
			if (sound.volume > minVolume)
			{
				sound.volume -= PlayerLoopManager.fixedDeltaTime * volumeDelta;
			}
		}
	}
}
