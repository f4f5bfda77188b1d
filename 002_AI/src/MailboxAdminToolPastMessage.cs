/*
 * Shows one saved past message as a row of labeled text (TO, BANNER URL, SUBJECT, BODY). It keeps
 * a reference to that message so its buttons can pass it back to the MailboxAdminTool singleton to
 * open in the form or preview.
 */
using TMPro;
using UnityEngine;

public class MailboxAdminToolPastMessage : MonoBehaviour
{
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI uGID;
        [SerializeField] internal TextMeshProUGUI bannerUrl;
        [SerializeField] internal TextMeshProUGUI subject;
        [SerializeField] internal TextMeshProUGUI body;
    }

    [SerializeField] private Components _components;

    private class Data
    {
        internal MailboxAdminTool.PastMessage pastMessage; 
    }

    private Data _data = new Data();

    internal void Populate(MailboxAdminTool.PastMessage pastMessage)
    {
        // UE_Open and UE_Preview pass on this stored reference, so Populate must run before either
        // button is used.
        _data.pastMessage = pastMessage;
        _components.uGID.text = $"TO: {pastMessage.uGID}";
        _components.bannerUrl.text = $"BANNER URL: {pastMessage.bannerUrl}";
        _components.subject.text = $"SUBJECT: {pastMessage.subject}";
        _components.body.text = $"BODY: {pastMessage.body}";
    }
    public void UE_Open()
    {
        MailboxAdminTool.instance.OpenPastMessage(_data.pastMessage);
    }
    public void UE_Preview()
    {
        MailboxAdminTool.instance.PreviewPastMessage(_data.pastMessage);
    }
}
