/*
 * Shows the current commons name: Show turns on the text's parent object and copies
 * GameStateManager.CurrentCommonsName into the label, but does nothing in a PvP outpost.
 */
using UnityEngine;
using TMPro;

public class EnterNewCommonsView : SingleMonoBehaviour<EnterNewCommonsView>
{

	#region Editor Variables
	[SerializeField]
	private CanvasGroup textParentCanvasGroup = default;
	[SerializeField]
	private TextMeshProUGUI newCommonsText = default;
	#endregion

	#region Public Methods
	internal void Show()
    {
        if (GameStateManager.IsPvPOutpost)
            return;

        textParentCanvasGroup.gameObject.SetActive(true);

        newCommonsText.text = GameStateManager.CurrentCommonsName;
    }
    #endregion
}
