/*
 * Queues reward pop-ups and shows them one at a time in a single window. TryShow enqueues each
 * request and displays it at once only when the game is in the outpost and no other window is
 * open; otherwise the entry waits until TryShowQueued is called. Show dequeues an entry, records
 * its action and reward text, fills the texts and pushes the window. The exit action steps through
 * the rest of the queue before hiding. Hiding pops the window and then asks the level-up screen to
 * show its own queue.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using MiniGame;

internal sealed class GenericRewardManager : SingleWindow<GenericRewardManager>
{
    /// <summary>
    /// True only when the singleton exists and is currently open.
    /// </summary>
    public static bool IsActive => instance && instance.IsOpen;
    
    #region Components

    [Serializable]
    private class Components
    {
        [SerializeField] internal GameObject container;
        [SerializeField] internal GameObject button;
        [SerializeField] internal GameObject exitButton;
        [SerializeField] internal TextMeshProUGUI rewardText;
        [SerializeField] internal TextMeshProUGUI bottomText;
        [SerializeField] internal TextMeshProUGUI buttonText;
        [SerializeField] internal TextMeshProUGUI titleText;
    }

    [SerializeField] private Components _components;

    #endregion

    #region Data

    private class Data
    {
        internal Action showMeAction;

        /// <summary>
        /// The reward text of the entry most recently shown. TryShow compares against it to drop a
        /// request for the same text.
        /// </summary>
        internal string lastShowString;
    }

    private Data _data = new Data();

    #endregion

    #region Queues

    private class QueueData
    {
        internal string rewardText;
        internal Action action;
        internal string bottomText;
        internal string buttonText;
        internal bool hideExit;
        internal bool hideTitle;
    }

    private Queue<QueueData> _queue = new Queue<QueueData>();

    #endregion

    #region Public API

    internal void TryShowQueued()
    {
        if (_queue.Count == 0)
            return;

        Show();
    }

    internal void TryShow(string rewardString, string bottomString, Action showMeAction, bool hideExit = false, bool hideTitle = false, string buttonText = "SHOW ME!")
    {
        // Only the most recently shown text is checked, and nothing here resets it on hide, so the
        // same reward text cannot be shown twice in a row. Identical entries that are still
        // waiting in the queue are not detected.
        if (_data.lastShowString == rewardString)
            return;

        // Hides an open notification window first, so the two pop-ups are not on screen together.
        if (GenericNotificationManager.IsActive)
            SingleWindow<GenericNotificationManager>.instance.Hide();

        _queue.Enqueue(new QueueData()
        {
            rewardText = rewardString,
            action = showMeAction,
            bottomText = bottomString,
            buttonText = buttonText,
            hideExit = hideExit,
            hideTitle = hideTitle
        });

        // The entry stays queued when this returns early; it is shown later through TryShowQueued.
        if (GameStateManager.IsInOutpost == false || WindowManager.hasAnyOpenWindow)
            return;

        Show();
    }

    #endregion

    #region Backend

    private void Show()
    {
        if (_queue.Count == 0)
            return;

        var data = _queue.Dequeue();

        _data.showMeAction = data.action;
        _data.lastShowString = data.rewardText;

        _components.rewardText.text = data.rewardText;
        _components.titleText.gameObject.SetActive(!data.hideTitle);
        _components.exitButton.SetActive(!data.hideExit);
        _components.buttonText.text  = data.buttonText;
        _components.bottomText.text = data.bottomText;
        Push(false);
        // The action button shows only for the last queued entry that has an action. While more
        // entries wait, the player can only step through them with the exit button.
        _components.button.gameObject.SetActive(_data.showMeAction != null && _queue.Count == 0);

    }
    
    private void Hide()
    {
        Pop();
        // Control moves to the level-up screen's queue once this window closes.
        SingleWindow<LevelUpScreen>.instance.TryShowQueued();
    }

    #endregion

    #region Actions

    public void UE_ShowMe()
    {
        // The window closes before the stored action runs, so an action that opens another window
        // does so after this one is gone.
        Hide();

        if(_data.showMeAction != null)
            _data.showMeAction();
    }
    
    /// <summary>
    /// Each exit press moves to the next queued reward, and the window hides only when the queue is
    /// empty.
    /// </summary>
    public void UE_Exit()
    {
        if (_queue.Count == 0)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void UE_ExitViaBackground()
    {
        // A tap on the background is ignored while the current entry has an action, so only the
        // buttons can close such a reward.
        if (_data.showMeAction != null)
            return;

        Hide();
    }

    #endregion
}
