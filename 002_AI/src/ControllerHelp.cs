/*
 * Counts taps and, from the tapHelpCount-th tap on (default 2), shows the tutorial dialogue on
 * every tap until it is finished.
 */
using UnityEngine;

public class ControllerHelp : MonoBehaviour
{
	int tapCount;
	[SerializeField]
	internal int tapHelpCount = 2;

	public void UE_OnMousedown()
	{
		++this.tapCount;
		if (this.tapCount >= this.tapHelpCount && !SingleMonoBehaviour<HUDTutorial>.instance.HasFinishedDialogue(NUXTarget.ExitTestDriveAssociation))
		{
			SingleMonoBehaviour<HUDTutorial>.instance.ShowDialogue(NUXTarget.ExitTestDriveAssociation, true);
		}
	}
}
