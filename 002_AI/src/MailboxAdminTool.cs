/*
 * Admin panel for composing and sending mailbox messages: UE_ handlers bound to UI controls check
 * the form, edit the body with rich-text tags, fill templates and drive previews. UE_Send starts
 * the button effect, waits in SendDelayed, then Send packs the inputs and SendOnServer posts them,
 * with _sending blocking a second send until the reply. On success Store records the inputs in
 * PlayerPrefs and SaveMessage writes a JSON file, and Clear empties the form; on failure an error
 * screen appears. The past-message list is rebuilt from that file whenever the component is
 * enabled or the list is shown.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MailboxAdminTool : SingleMonoBehaviour<MailboxAdminTool> {
    [Serializable]
    private class Template {
        [SerializeField] internal string id;
        [SerializeField] internal string banner;
        [SerializeField] internal string subject;
        [SerializeField, Multiline(4)] internal string body;
    }

    [Serializable]
    private class Components {
        [SerializeField] internal TMP_InputField subjectInput;
        [SerializeField] internal TMP_InputField bodyInput;
        [SerializeField] internal TMP_InputField toInput;
        [SerializeField] internal TMP_InputField bannerInput;
        [SerializeField] internal TMP_InputField creditsInput;
        [SerializeField] internal TMP_InputField crystalsInput;
        [SerializeField] internal TextMeshProUGUI sendButtonText;
        [SerializeField] internal GameObject announcementCheckmark;
        [SerializeField] internal GameObject sendButtonJuice;
        [SerializeField] internal GameObject messageSentScreen;
        [SerializeField] internal GameObject borkScreen;
        [SerializeField] internal MailboxLetterViewPreview mailboxLetterPreview;
        [SerializeField] internal TMP_InputField sizeInput;
        [SerializeField] internal TMP_InputField colorInput;
        [SerializeField] internal TMP_InputField linkURLInput;
        [SerializeField] internal TMP_InputField linkTextInput;
        [SerializeField] internal GameObject linkScreen;
        [SerializeField] internal RectTransform pastMessageList;
        [SerializeField] internal RectTransform pastMessageContainer;

        /// <summary>
        /// Row instances currently in the past-message list; LoadPastMessages destroys and empties
        /// them before rebuilding, so rows are not duplicated.
        /// </summary>
        internal List<MailboxAdminToolPastMessage> pastMessages = new List<MailboxAdminToolPastMessage>();
    }

    [Serializable]
    private class Dynamics {
        [SerializeField] internal string directSendText;
        [SerializeField] internal string announcementSendText;
    }

    [Serializable]
    private class Prefabs {
        [SerializeField] internal MailboxAdminToolPastMessage mailboxAdminToolPastMessage;
    }

    [SerializeField] private Template[] _templates;
    [SerializeField] private Components _components;
    [SerializeField] private Dynamics _dynamics;
    [SerializeField] private Prefabs _prefabs;

    /// <summary>
    /// These values are posted with every send, and their form field names come from nameof, so
    /// renaming these members changes the names the server receives.
    /// </summary>
    private static string template = "daldatec/message/announcement.en.txt.pongo2";
    private static string directKind = "internal";
    private static string announcementKind = "announcement";

    private bool _sending;
    private bool _sendAsAnnouncement;

    /// <summary>
    /// Value posted as the kind field: announcementKind while the announcement toggle is on,
    /// otherwise directKind.
    /// </summary>
    private string kind => _sendAsAnnouncement ? announcementKind : directKind;

    protected override void Awake() {
        base.Awake();
        // Defaults the recipient to the logged-in user's ugid, so a send made without editing this
        // field goes to the sender.
        _components.toInput.text = LoginManager.user.ugid.ToString();
    }
    private void OnEnable() {
        // Rebuilds the past list each time the panel is enabled, so it picks up messages saved
        // earlier, including in a previous session.
        LoadPastMessages();
    }
    /// <summary>
    /// Posts one message to the "send" endpoint and blocks the admin window until the server
    /// answers. The to, subject and data fields are always sent; attachments and header are added
    /// only when non-empty. Both callbacks re-enable the window and reset _sending.
    /// </summary>
    internal void SendOnServer(string to, string subject, string body, string attachments, string header) {
        SingleWindow<AdminTool>.instance.SetInteractable(false);

        WWWForm data = new WWWForm();
        data.AddField(nameof(template), template);
        data.AddField(nameof(kind), kind);
        data.AddField("from", LoginManager.user.ugid.ToString());
        data.AddField(nameof(to), to);
        data.AddField(nameof(subject), subject);
        data.AddField("data", body);
        if (UGen.IsNullOrEmpty(attachments) == false) data.AddField("attachments", attachments);
        if (UGen.IsNullOrEmpty(header) == false) data.AddField("header", header);

        // The body argument is already JSON-wrapped, so the raw editor text is captured here for
        // the past-message record. It has to be read now, because Clear empties the input before
        // SaveMessage runs.
        string unformattedBody = _components.bodyInput.text;

        u.Server.Send<MailboxSendResponse>("send", data, delegate (MailboxSendResponse data) {
            SingleWindow<AdminTool>.instance.SetInteractable(true);
            SingleWindow<MailboxManager>.instance.SyncWithServer();
            // Store reads the inputs, so it must run before Clear. _sending must also be false
            // before Clear, or Clear's guard returns without clearing.
            Store();
            _sending = false;
            Clear();
            _components.messageSentScreen.SetActive(true);
            SaveMessage(header, subject, unformattedBody, _sendAsAnnouncement ? string.Empty : to);
        }, delegate (ErrorMap errorMap) {
            SingleWindow<AdminTool>.instance.SetInteractable(true);
            _sending = false;
            // The form is not cleared on failure, so its contents remain for another attempt.
            _components.borkScreen.SetActive(true);
            _components.sendButtonJuice.SetActive(false);
        });
    }

    /// <summary>
    /// Checks the required fields in order (to, unless announcing; then subject; then body) and
    /// stops at the first empty one with a dialog. Only after that does it start the button effect
    /// and the delayed send. The banner and attachment amounts are optional.
    /// </summary>
    public void UE_Send() {
        if (UGen.IsNullOrEmpty(_components.toInput.text) && _sendAsAnnouncement == false) {
            SingleModalContent<DialogBox>.instance.Open("The to field was left empty", delegate { }, "OOPS!");
            return;
        }

        if (UGen.IsNullOrEmpty(_components.subjectInput.text)) {
            SingleModalContent<DialogBox>.instance.Open("The subject field was left empty", delegate { }, "OH FARTS!");
            return;
        }

        if (UGen.IsNullOrEmpty(_components.bodyInput.text)) {
            SingleModalContent<DialogBox>.instance.Open("The body field was left empty", delegate { }, "FRIGGIN HECK!");
            return;
        }

        _components.sendButtonJuice.SetActive(true);
        StartCoroutine(SendDelayed());
    }

    public void UE_ToggleAnnouncement() {
        SetAnnouncementState(_sendAsAnnouncement == false);
    }

    public void UE_Clear() {
        Clear();
    }

    public void UE_FillTemplate(string id) {
        // Unknown ids are ignored. With duplicate ids, Array.Find picks the first match.
        Template template = Array.Find(_templates, t => t.id == id);
        if (template != null) FillTemplate(template);
    }

    public void UE_Preview() {
        string subject = _components.subjectInput.text;
        string body = _components.bodyInput.text;
        string bannerUrl = _components.bannerInput.text;
        // The preview only learns whether an attachment exists, not its amounts.
        bool hasCredits = UGen.IsNullOrEmpty(_components.creditsInput.text) == false;
        bool hasCrystals = UGen.IsNullOrEmpty(_components.crystalsInput.text) == false;

        ShowPreview(bannerUrl, subject, body, hasCredits, hasCrystals);
    }

    private enum Format { AlignRight, AlignCenter, AlignLeft, Size, Color, Bold, Italic, Underline, StrikeThrough }

    public void UE_FormatAlignRight() {
        FormatTextInTextbox(Format.AlignRight);
    }
    public void UE_FormatAlignCenter() {
        FormatTextInTextbox(Format.AlignCenter);
    }
    public void UE_FormatAlignLeft() {
        FormatTextInTextbox(Format.AlignLeft);
    }
    public void UE_FormatSize() {
        FormatTextInTextbox(Format.Size);
    }
    public void UE_FormatColor() {
        FormatTextInTextbox(Format.Color);
    }
    public void UE_FormatBold() {
        FormatTextInTextbox(Format.Bold);
    }
    public void UE_FormatItalic() {
        FormatTextInTextbox(Format.Italic);
    }
    public void UE_FormatUnderline() {
        FormatTextInTextbox(Format.Underline);
    }
    public void UE_FormatStrikeThrough() {
        FormatTextInTextbox(Format.StrikeThrough);
    }

    public void UE_ShowInsertLink() {
        _components.linkScreen.SetActive(true);
    }

    /// <summary>
    /// Inserts an anchor tag built from the link URL and text inputs at the body's caret, then
    /// closes the link screen. For example, URL x with text Shop inserts &lt;a
    /// href="x"&gt;Shop&lt;/a&gt;.
    /// </summary>
    public void UE_InsertLink() {
        TMP_InputField iF = _components.bodyInput;
        string text = iF.text;
        string formated = $"<a href=\"{_components.linkURLInput.text}\">{_components.linkTextInput.text}</a>";
        text = text.Insert(iF.caretPosition, formated);
        iF.text = text;
        _components.linkScreen.SetActive(false);
    }

    public void UE_HidePastList()
    {
        _components.pastMessageList.gameObject.SetActive(false);
    }
    public void UE_ShowPAstList()
    {
        _components.pastMessageList.gameObject.SetActive(true);
        LoadPastMessages();
    }

    /// <summary>
    /// Resets the form to a direct message with all inputs empty. It does nothing while a send is
    /// in flight, so the inputs that Store reads in the success callback stay intact until the
    /// reply.
    /// </summary>
    private void Clear() {
        if (_sending) return;
        SetAnnouncementState(false);
        _components.sendButtonJuice.SetActive(false);
        _components.toInput.text = string.Empty;
        _components.subjectInput.text = string.Empty;
        _components.bannerInput.text = string.Empty;
        _components.bodyInput.text = string.Empty;
        _components.creditsInput.text = string.Empty;
        _components.crystalsInput.text = string.Empty;
    }

    /// <summary>
    /// Gives the send button effect 2.5 seconds before the request goes out. The form can still be
    /// edited during this wait, and Send reads whatever it holds then.
    /// </summary>
    private IEnumerator SendDelayed() {
        yield return new WaitForSeconds(2.5f);
        Send();
    }

    private void Send() {
        if (_sending) return;
        // Set before the request, so a second coroutine started by repeated clicks returns above
        // instead of posting again while one request is pending.
        _sending = true;
        string to = _components.toInput.text;
        string subject = _components.subjectInput.text;
        // The body is posted as JSON of the form {"text":"..."}, built from the reused _bodyJson
        // instance.
        _bodyJson.text = _components.bodyInput.text;
        string body = JsonUtility.ToJson(_bodyJson);
        string header = _components.bannerInput.text;
        bool hasCredits = UGen.IsNullOrEmpty(_components.creditsInput.text) == false;
        bool hasCrystals = UGen.IsNullOrEmpty(_components.crystalsInput.text) == false;
        string formatedAttachments = string.Empty;
        // Builds a JSON array with one entry per filled amount. For example, credits 100 and
        // crystals 5 give [{"package":{"credit": 100}, "icon":"Tier1-Credits"},
        // {"package":{"crystal": 5}, "icon":"Tier1-Crystal"}]. Crystals alone give a one-element
        // array. With neither filled, the string stays empty and no attachments field is posted.
        // Amounts are pasted in unquoted, exactly as typed.
        if (hasCredits || hasCrystals) {
            string creditAttachment = "{\"package\":{\"credit\": "+_components.creditsInput.text+"}, \"icon\":\"Tier1-Credits\"}";
            string crystalAttachment = "{\"package\":{\"crystal\": "+_components.crystalsInput.text+"}, \"icon\":\"Tier1-Crystal\"}";
            formatedAttachments = $"[{(hasCredits ? creditAttachment : string.Empty)}{((hasCredits && hasCrystals) ? ", " : string.Empty)}{(hasCrystals ? crystalAttachment : string.Empty)}]"; 
        }
        SendOnServer(to, subject, body, formatedAttachments, header);
    }

    /// <summary>
    /// Appends one record of the current form to the PlayerPrefsX string array under
    /// admin_tool_sent_messages. The record is to,header,subject,body,flag, where the flag is
    /// "true" or "false".
    /// </summary>
    private void Store() {
        string to = _components.toInput.text;
        string subject = _components.subjectInput.text;
        string body = _components.bodyInput.text;
        string header = _components.bannerInput.text;
        bool hasCredits = UGen.IsNullOrEmpty(_components.creditsInput.text) == false;
        bool hasCrystals = UGen.IsNullOrEmpty(_components.crystalsInput.text) == false;
        bool attachment = hasCredits || hasCrystals;

        List<string> messages = new List<string>(PlayerPrefsX.GetStringArray("admin_tool_sent_messages"));
        messages.Add(to + "," + header + "," + subject + "," + body + "," + attachment.ToString().ToLower());
        PlayerPrefsX.SetStringArray("admin_tool_sent_messages", messages.ToArray());
    }

    /// <summary>
    /// Reads the records Store wrote and splits each one on commas into the same five fields, in
    /// the same order.
    /// </summary>
    private void LoadStored() {
        string[] messages = PlayerPrefsX.GetStringArray("admin_tool_sent_messages");
        foreach (string message in messages) {
            string[] split = message.Split(',');
            string to = split[0];
            string header = split[1];
            string subject = split[2];
            string body = split[3];
            bool attachment = bool.Parse(split[4]);
        }
    }

    /// <summary>
    /// Lets other code set the recipient field to a given ugid.
    /// </summary>
    internal void ProvideUGID(int ugid) {
        _components.toInput.text = ugid.ToString();
    }

    /// <summary>
    /// Applies the announcement flag to the checkmark, the button caption and the to field. The to
    /// field is locked while announcing, which matches UE_Send skipping the to check in that state.
    /// </summary>
    private void SetAnnouncementState(bool value) {
        _sendAsAnnouncement = value;
        _components.announcementCheckmark.SetActive(_sendAsAnnouncement);
        _components.sendButtonText.text = _sendAsAnnouncement ? _dynamics.announcementSendText : _dynamics.directSendText;
        _components.toInput.interactable = _sendAsAnnouncement == false;
    }

    private void FillTemplate(Template template) {
        _components.bannerInput.text = template.banner;
        _components.subjectInput.text = template.subject;
        _components.bodyInput.text = template.body;
    }

    [Serializable]
    public class PastMessage
    {
        public string uGID;
        public string bannerUrl;
        public string subject;
        public string body;
    }

    public List<PastMessage> _pastMessages = new List<PastMessage>();

    /// <summary>
    /// Appends the sent message to the in-memory list, then rewrites the whole file, so the file
    /// holds the full list.
    /// </summary>
    private void SaveMessage(string bannerUrl, string subject, string body, string uGID) {
        PastMessage pastMessage = new PastMessage() { bannerUrl = bannerUrl, subject = subject, body = body, uGID = uGID };
        _pastMessages.Add(pastMessage);
        SavePastMessages();
    }

    private void SavePastMessages()
    {
        string path = Application.persistentDataPath+"/past_messages.json";
        string json = JsonConvert.SerializeObject(_pastMessages.ToArray());
        byte[] fileBytes = Encoding.UTF8.GetBytes(json);
        File.WriteAllBytes(path, fileBytes);
    }
    /// <summary>
    /// Rebuilds the list UI from past_messages.json. A missing or empty file returns after the old
    /// rows are destroyed, leaving _pastMessages as it was. Otherwise the file's contents replace
    /// the list entirely.
    /// </summary>
    private void LoadPastMessages()
    {
        foreach (MailboxAdminToolPastMessage message in _components.pastMessages)
        {
            Destroy(message.gameObject);
        }
        _components.pastMessages.Clear();

        string path = Application.persistentDataPath + "/past_messages.json";
        if (File.Exists(path) == false) return;
        byte[] fileBytes = File.ReadAllBytes(path);
        string json = Encoding.UTF8.GetString(fileBytes);
        if (json == string.Empty) return;

        _pastMessages = new List<PastMessage>((PastMessage[])JsonConvert.DeserializeObject(json, typeof(PastMessage[])));
        foreach (PastMessage message in _pastMessages)
        {
            CreatePastMessage(message);
        }
    }
    private MailboxAdminToolPastMessage CreatePastMessage(PastMessage pastMessage)
    {
        GameObject go = Instantiate(_prefabs.mailboxAdminToolPastMessage.gameObject, _components.pastMessageContainer, false);
        // Each new row moves to the top, so after loading in saved order the newest message shows
        // first.
        go.transform.SetAsFirstSibling();
        MailboxAdminToolPastMessage message = go.GetComponent<MailboxAdminToolPastMessage>();
        message.Populate(pastMessage);
        _components.pastMessages.Add(message);
        return message;
    }

    internal void PreviewPastMessage(PastMessage pastMessage)
    {
        UE_HidePastList();
        // Attachments are not stored with past messages, so this preview never shows one.
        ShowPreview(pastMessage.bannerUrl, pastMessage.subject, pastMessage.body, false, false);
    }
    /// <summary>
    /// Copies a past message back into the form for reuse. Credits, crystals and the announcement
    /// state are left as they are.
    /// </summary>
    internal void OpenPastMessage(PastMessage pastMessage)
    {
        UE_HidePastList();
        _components.bannerInput.text = pastMessage.bannerUrl;
        _components.bodyInput.text = pastMessage.body;
        _components.subjectInput.text = pastMessage.subject;
        _components.toInput.text = pastMessage.uGID;
    }

    internal void ShowPreview(string header, string subject, string body, bool hasCredits, bool hasCrystals) {
        _components.mailboxLetterPreview.Populate(header, subject, body, hasCredits || hasCrystals);
    }

    /// <summary>
    /// Wraps the selected body text in the tag for format. The selection runs from the smaller of
    /// caret and anchor to the larger, so it works in either drag direction. Example: "hello world"
    /// with anchor 6 and caret 11 selects "world", and Bold gives "hello &lt;b&gt;world&lt;/b&gt;".
    /// With no selection the length is 0, so an empty tag pair is inserted at the caret.
    /// </summary>
    private void FormatTextInTextbox(Format format) {
        TMP_InputField iF = _components.bodyInput;
        string text = iF.text;
        int caretStart = iF.caretPosition < iF.selectionAnchorPosition ? iF.caretPosition : iF.selectionAnchorPosition;
        int extraOffset = iF.caretPosition > iF.selectionAnchorPosition ? iF.caretPosition : iF.selectionAnchorPosition;
        int length = extraOffset - caretStart;
        string selectedText = text.Substring(caretStart, length);
        text = text.Remove(caretStart, length);
        string formatedText = GetFormating(format, selectedText);
        text = text.Insert(caretStart, formatedText);
        iF.text = text;
    }

    /// <summary>
    /// Returns TextMeshPro rich-text markup. Size and color use the raw text of their inputs; for
    /// example, a color input of red gives &lt;color=red&gt;text&lt;/color&gt;.
    /// </summary>
    private string GetFormating(Format format, string text) {
        switch (format) {
            case Format.AlignRight: return $"<align=\"right\">{text}</align>";
            case Format.AlignCenter: return $"<align=\"center\">{text}</align>";
            case Format.AlignLeft: return $"<align=\"left\">{text}</align>";
            case Format.Size: return $"<size=\"{_components.sizeInput.text}\">{text}</size>";
            case Format.Color: return $"<color={_components.colorInput.text}>{text}</color>";
            case Format.Bold: return $"<b>{text}</b>";
            case Format.Italic: return $"<i>{text}</i>";
            case Format.Underline: return $"<u>{text}</u>";
            case Format.StrikeThrough: return $"<s>{text}</s>";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Reused wrapper whose single text field becomes the posted body JSON.
    /// </summary>
    private BodyJson _bodyJson = new BodyJson();

    private class BodyJson {
        public string text;
    }
}
