/*
 * Resumes NPC auto-speak while enabled and pauses it when disabled, if an NPCManager exists.
 */
using UnityEngine;

public class NPCPause : MonoBehaviour
{
	private void OnEnable()
	{
		SingleMonoBehaviour<NPCManager>.instance?.ResumeAutoSpeak();
	}

	private void OnDisable()
	{
		SingleMonoBehaviour<NPCManager>.instance?.PauseAutoSpeak();
	}
}
