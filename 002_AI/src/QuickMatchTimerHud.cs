/*
 * Hides itself on each enable unless RecordingTools.showHud is true.
 */
using UnityEngine;

public class QuickMatchTimerHud : SingleMonoBehaviour<QuickMatchTimerHud>
{
	private void OnEnable()
	{
		base.gameObject.SetActive(RecordingTools.showHud);
	}
}
