/*
 * Singleton popup that shows a message with an accept button and an optional cancel button. Open
 * and OpenNotification fill it through ConfigureButtons and then call Push from the SingleWindow
 * base, and OpenNotification makes Pop the accept action when none is given.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdminActionPopup : SingleWindow<AdminActionPopup>
{
    [SerializeField]
    private TextMeshProUGUI messageField;

    [SerializeField]
    private TextMeshProUGUI acceptLabel;

    [SerializeField]
    private TextMeshProUGUI cancelLabel;


    [SerializeField]
    private Button acceptButton;

    [SerializeField]
    private Button cancelButton;



    public void OpenNotification(string messageText, Action onAccept = null)
    {
        onAccept ??= Pop;
        OnOpen();
        ConfigureButtons(messageText, onAccept, "Okay");
        Push();
    }

    public void Open(string messageText, Action onAccept, string acceptText, Action onCancel = null, string cancelText = "")
    {
        ConfigureButtons(messageText, onAccept, acceptText, onCancel, cancelText);
        Push();
    }

    public void ConfigureButtons(string messageText, Action onAccept, string acceptText, Action onCancel = null, string cancelText = "")
    {
        messageField.SetText(messageText);
        // Replacing the event drops every earlier listener, persistent ones included; onAccept is
        // invoked directly on click, so it must not be null.
        acceptButton.onClick = new();
        acceptButton.onClick.AddListener(() => { onAccept(); });
        acceptLabel.SetText(acceptText);

        // Without onCancel the cancel button is hidden, and its old listener and label are left as
        // they were.
        cancelButton.gameObject.SetActive(onCancel != null);
        if (onCancel != null)
        {
            cancelButton.onClick = new();
            cancelButton.onClick.AddListener(() => { onCancel(); });
            cancelLabel.SetText(cancelText);
        }
    }

    void OnOpen()
    {
        Debug.LogError("bad");
    }
}
