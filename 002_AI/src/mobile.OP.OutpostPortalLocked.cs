/*
 * A pushed window that shows what unlocks a locked portal and the task for it. An optional "show
 * me" button is visible only when an action is supplied. That action runs on click.
 */
using TMPro;
using UnityEngine;

public class OutpostPortalLocked : SingleWindow<OutpostPortalLocked>
{
    [SerializeField]
    Components _components;

    Data _data = new Data();
    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
    }

    internal void Show(string unlock, string task, System.Action showMeAction = null)
    {
        // The requirement text goes on its own line, below the "TO UNLOCK" heading.
        _components.unlockText.text = "TO UNLOCK \n" + unlock;
        _components.showMeButton.SetActive(showMeAction != null);
        _components.taskText.text = task;
        _data.showMeAction = showMeAction;
        Push(false);
    }

    public void UE_ShowMe()
    {
        _data.showMeAction.Invoke();
    }

    public void UE_Exit()
    {
        Pop();
    }

    public void UE_ExitViaBackground()
    {
        // While the "show me" button is visible, a background tap does not close the window. Only
        // the exit button or "show me" does.
        if (_components.showMeButton.activeSelf)
            return;
        Pop();
    }

    [System.Serializable]
    class Components
    {
        [SerializeField]
        internal TextMeshProUGUI unlockText, taskText;
        [SerializeField]
        internal GameObject showMeButton;
    }

    class Data
    {
        internal System.Action showMeAction;
    }
}
