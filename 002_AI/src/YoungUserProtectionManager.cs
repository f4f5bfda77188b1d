/*
 * Age gate window for the logged-in player. SafeGuard runs the caller's callback at once for an
 * approved player; otherwise it pushes the window, which reopens the last checkpoint page. A
 * slider value above 12 sends an adult verification request, while a lower value leads through
 * parental consent to entering a parent's email, which is validated and sent to the server. While
 * a waiting-for-verification page is shown, Update fetches the player record at most once per
 * check delay. Yahoo-family addresses are routed to a separate approve-or-reject page. Closing the
 * window runs the stored callback only if the player is approved by then.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Collections.Generic;
using EvviNex.TRoutines;
using System.Net.Mail;

internal sealed class YoungUserProtectionManager : SingleWindow<YoungUserProtectionManager>
{
    [SerializeField] private GameObject _container;

    [SerializeField] private Pages _pages;

    private GameObject _activePage;

    [SerializeField] private PageComponents _pageComponents;

    internal bool active;

    private float _nextCheckTime;

    private System.Action _completionCallback;

    /// <summary>
    /// Updated only when ParentalConsent or WaitingForVerification is shown. Until then it holds
    /// the enum's zero value, SelectAge.
    /// </summary>
    private Page _checkpointPage;

    [SerializeField] private float _verificationCheckDelay;
    [SerializeField] private float _resendEmailCooldownDuration = 10;

    /// <summary>
    /// Set by GetPageGameObjectByEnum: true only while WaitingForVerification or VerificationResent
    /// is the page last shown.
    /// </summary>
    private bool _checkVerified;

    /// <summary>
    /// UE_Back invokes this directly, so every page offering a back button must be reached through
    /// a handler that assigns it.
    /// </summary>
    private System.Action _backAction;

    private string _storedEmailEntry;

    /// <summary>
    /// Compared against Time.time to throttle resend requests.
    /// </summary>
    private float _nextAllowResendEmailTime;

    #region HELPERS
    private static ServerPlayer player
    {
        get { return LoginManager.player; }
    }


    private bool _selectedAdult
    {
        // Slider values of 13 and above count as adult; 12 does not.
        get { return _pageComponents.ageSlider.value > 12; }
    }
    #endregion

    #region INIT
    protected override void Awake()
    {
        base.Awake();
        Initialize();

        _pageComponents.ageSlider.onValueChanged.AddListener(BindSliderValue);
    }

    private void Update()
    {
        UpdateCheckVerification();
    }

    private void BindSliderValue(float value)
    {
        // Example: 1 gives "1 year old" and 5 gives "5 years old". Continue stays disabled while
        // the slider is at 0.
        _pageComponents.ageText.text = value == 1 ? (value + " year old") : (value + " years old");

        _pageComponents.continueButton.interactable = value > 0;
    }
    #endregion

    #region WEBVIEW ACTIONS
    public void UE_Exit()
    {
        Pop();
    }

    public void UE_Back()
    {
        _backAction();
    }

    public void UE_Continue()
    {
        if (_selectedAdult)
        {
            UGen.GALogEvent("Age_13Plus");
            TryAllowAdultAccess();
        }
        else
        {
            ShowPage(Page.ParentalConsent);
        }
    }

    public void UE_OkayNoParent()
    {
        Pop();
    }

    public void UE_OkayComeBackLater()
    {
        Pop();
    }

    public void UE_EnterEmail()
    {
        ShowPage(Page.EnterEmail);
    }

    public void UE_ReenterEmail()
    {
        _backAction = (() => { ShowPage(Page.WaitingForVerification); });
        ShowPage(Page.NotMyEmail);
    }

    public void UE_ComeBackLaterVerification()
    {
        _backAction = (() => { ShowPage(Page.WaitingForVerification); });
        ShowPage(Page.ComeBackLater);
    }

    public void UE_ComeBackLaterReVerification()
    {
        _backAction = (() => { ShowPage(Page.VerificationResent); });
        ShowPage(Page.ComeBackLater);
    }

    public void UE_SendEmail()
    {
        _storedEmailEntry = _pageComponents.sendEmailInput.text;
        // Copies the entry into the change-email field so that page opens prefilled.
        _pageComponents.resendEmailInput.text = _storedEmailEntry;

        // The Yahoo check runs before validation, so such addresses never trigger a verification
        // request here. An invalid address shows the error marker and keeps the current page.
        if (isYahooEmail(_storedEmailEntry))
        {
            ShowPage(Page.YahooEmail);
            return;
        }
        if (!IsValidEmail(_storedEmailEntry))
        {
            _pageComponents.sendEmailInvald.SetActive(true);
            return;
        }
        ShowPage(Page.WaitingForVerification);
        VeriftyParentEmail(_storedEmailEntry);
    }

    public void UE_ChangeEmail()
    {
        _storedEmailEntry = _pageComponents.resendEmailInput.text;
        if(isYahooEmail(_storedEmailEntry))
        {
            ShowPage(Page.YahooEmail);
            return;
        }
        if (!IsValidEmail(_storedEmailEntry))
        {
            _pageComponents.resendEmailInvalid.SetActive(true);
            return;
        }
        ShowPage(Page.WaitingForVerification);
        ChangeVeriftyParentEmail(_storedEmailEntry);
    }

    public void UE_ResendEmail()
    {
        // Example: with a 10 s cooldown, a tap at t = 3 allows the next one from t = 13, and a tap
        // at t = 8 does nothing.
        if (Time.time < _nextAllowResendEmailTime)
        {
            return;
        }
            
        _nextAllowResendEmailTime = Time.time + _resendEmailCooldownDuration;
        ShowPage(Page.VerificationResent);
        ResendEmail();
    }

    public void UE_NotNowParentalConsent()
    {
        ShowPage(Page.ParentNotAvailable);
        _backAction = (() => { ShowPage(Page.ParentalConsent); });
    }

    public void UE_NotNowEnterEmail()
    {
        ShowPage(Page.ParentNotAvailable);
        _backAction = (() => { ShowPage(Page.EnterEmail); });
    }

    public void UE_Support()
    {
        Pop();
    }

    public void UE_Help()
    {
        _backAction = (() => { ShowPage(Page.SelectAge); });
        ShowPage(Page.Help);
    }
    #endregion

    private void Refresh()
    {
        // Example: with a delay of 5, a call at t = 2 fetches and then blocks further fetches
        // until t = 7.
        if (_nextCheckTime > Time.time)
        {
            return;
        }

        _nextCheckTime = Time.time + _verificationCheckDelay;

        u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
    }

    public void UE_ApproveYahoo()
    {
        ShowPage(Page.Verified);
        // Sends adult false with the stored email and the Yahoo flag, and marks the local player
        // approved without waiting for the server's reply.
        TryApproveOnServer(false, _storedEmailEntry, true);
        LoginManager.player.approved = true;

    }

    public void UE_RejectYahoo()
    {
        // Pops before the local approval is cleared.
        Pop();
        RejectYahooEmailOnServer();
        LoginManager.player.approved = false;
    }

    public void UE_ShowParentHotlineEmail()
    {
        // Opens the device mail client through a mailto URL.
        Application.OpenURL("mailto:ParentHotline@studio.example");
    }

    #region SERVER OPERATIONS

    private void ResendEmailOnServer()
    {
        u.Server.Send<SocialGET>(string.Format("player/{0}/email/resend", LoginManager.player.ugid));
    }
    private void TryApproveOnServer(bool adult, string email, bool yahoo, System.Action<ErrorMap> failure = null)
    {
        WWWForm args = new WWWForm();

        // Booleans are sent as lower-case "true" or "false". The email field is added only for a
        // non-adult request.
        args.AddField("adult", adult.ToString().ToLower());
        args.AddField("yahoo", yahoo.ToString().ToLower());
        if (!adult)
        {
            args.AddField("email", email);
        }

        u.Server.Send<AgeGateResponse>(string.Format("player/{0}/agegate/verify", LoginManager.ugid), args, (data) =>
        {
            // The reply's adult flag decides the outcome. SetAllowAccess does nothing when it is
            // false.
            SetAllowAccess(data.adult);
        }, (errorMap) =>
        {
            failure?.Invoke(errorMap);
        });
    }

    private void RejectYahooEmailOnServer()
    {
        u.Server.Send<SocialPOST>(string.Format("player/{0}/agegate/reject", LoginManager.ugid), UGen.Form("", ""));
    }

    #endregion

    #region STATUS
    protected override void Initialize()
    {
        // Marks the age page as active so the first ShowPage deactivates it.
        _activePage = _pages.selectAge;
    }

    private void UpdateCheckVerification()
    {
        if (!_checkVerified)
        {
            return;
        }

        Refresh();
    }

    internal void SafeGuard(System.Action completionCallback)
    {
        // An approved player skips the window and the callback runs immediately. A disapproved
        // player sees NoAccess and their callback is not stored.
        if (player.isApproved)
        {
            completionCallback?.Invoke();
            return;
        }

        if (!player.isDisapproved)
        {
            _completionCallback = completionCallback;
            Push(false);
        }
        else
        {
            Push(false);
            ShowPage(Page.NoAccess);
        }
    }

    internal void SetAllowAccess(bool adult)
    {
        if (adult)
        {
            // Pop then runs Hide, which calls the stored callback if player.isApproved reports
            // true.
            LoginManager.player.approved = true;

            OptionsManager.instance.SetAgeVerifiedState(true);

            Pop();
        }
    }

    private void FailedAllowAdultAccess(ErrorMap errorMap)
    {
        // Re-enables the button that TryAllowAdultAccess disabled, so the player can try again.
        _pageComponents.continueButton.interactable = true;
    }

    private void Show()
    {
        _container.SetActive(true);
        // Reopens the last checkpoint page instead of starting from the age page.
        ShowPage(_checkpointPage);
        active = true;
    }

    private void Hide()
    {
        _container.SetActive(false);
        active = false;

        if (player.isApproved && _completionCallback != null)
        {
            _completionCallback();
        }
    }

    private void RefreshEmailTextSections(string email)
    {
        // On the first call each element's current text is cached as a template. Later calls
        // substitute into those templates, so a second, different email replaces the first one
        // instead of being appended to text that was already filled in.
        if (_pageComponents.emailStrings == null)
        {
            _pageComponents.emailStrings = new List<string>();
            foreach (var item in _pageComponents.emailTextElements)
            {
                _pageComponents.emailStrings.Add(item.text);
            }
        }

        for (int i = 0; i < _pageComponents.emailStrings.Count; i++)
        {
            _pageComponents.emailTextElements[i].text = _pageComponents.emailStrings[i].Replace(_pageComponents.emailPlaceholder, email);
        }
    }
    #endregion

    #region PAGES
    private void ShowPage(Page page)
    {
        HideActivePage();

        // GetPageGameObjectByEnum also resets the polling flag and may move the checkpoint, so
        // every page change goes through it. Page.Refresh, which has no case, returns null.
        _activePage = GetPageGameObjectByEnum(page);
        _activePage.SetActive(true);
    }

    private GameObject GetPageGameObjectByEnum(Page page)
    {
        _checkVerified = false;

        switch (page)
        {
            case Page.SelectAge:
                return _pages.selectAge;

            case Page.Help:
                return _pages.help;

            case Page.ParentalConsent:
                _checkpointPage = Page.ParentalConsent;
                return _pages.parentalConsent;

            case Page.EnterEmail:
                return _pages.enterEmail;

            case Page.WaitingForVerification:
                _checkVerified = true;
                _checkpointPage = Page.WaitingForVerification;
                return _pages.waitingForVerification;

            case Page.VerificationResent:
                _checkVerified = true;
                return _pages.verificationResent;

            case Page.VerificationResentSupport:
                return _pages.verificationResentSupport;

            case Page.NotMyEmail:
                return _pages.notMyEmail;

            case Page.ParentNotAvailable:
                return _pages.parentNotAvailable;

            case Page.ComeBackLater:
                return _pages.comeBackLater;

            case Page.Verified:
                return _pages.verified;

            case Page.NoAccess:
                return _pages.noAccess;

            case Page.YahooEmail:
                return _pages.yahooEmail;
        }

        return null;
    }

    private void HideActivePage()
    {
        if (_activePage == null)
        {
            return;
        }

        _activePage.SetActive(false);
        _activePage = null;
    }

    internal void RefreshParentVerified()
    {
        // Ends polling once the player is approved or disapproved. Otherwise the current page
        // stays and polling continues.
        if (player.isApproved)
        {
            ShowPage(Page.Verified);
            _checkVerified = false;
        }
        else if (player.isDisapproved)
        {
            ShowPage(Page.NoAccess);
            _checkVerified = false;
        }
    }

    private void TryAllowAdultAccess()
    {
        // Blocks repeated taps until the request fails or succeeds and pops the window.
        _pageComponents.continueButton.interactable = false;
        TryApproveOnServer(true, "", false, FailedAllowAdultAccess);
    }

    private void VeriftyParentEmail(string email)
    {
        RefreshEmailTextSections(email); 
        TryApproveOnServer(false, email, false);
    }

    private void ChangeVeriftyParentEmail(string email)
    {
        RefreshEmailTextSections(email); 
        TryApproveOnServer(false, email, false);
    }

    private void ResendEmail()
    {
        ResendEmailOnServer();
    }
    #endregion

    #region VALIDATION
    private bool isYahooEmail(string email)
    {
        return email.Contains("@yahoo") || email.Contains("@rocketmail")  || email.Contains("@ymail");
    }
    private bool IsValidEmail(string email)
    {
        try
        {
            var addr = new System.Net.Mail.MailAddress(email);
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }
    #endregion

    #region RESERVED
    public override void Push(bool isModal = false)
    {
        // Show runs first so the checkpoint page is active before the base window logic pushes.
        Show();
        base.Push(isModal);
    }

    protected override void PushNonWindow(bool isReplace = false)
    {
        // Always replaces, whatever the caller passed.
        isReplace = true;
        WindowManager.PushWindowMenu(this, isReplace);
    }

    public override void Pop()
    {
        // Hide runs after the base pop, and it is where the completion callback fires.
        base.Pop();
        Hide();
    }

    public override void OnEscapeBack()
    {
        // Escape does nothing while the container is visible; it pops only once the container is
        // inactive.
        if (_container.activeSelf)
        {
            return;
        }

        Pop();
    }

    public override void OnNetworkError()
    {
        Pop();
    }

    public override void OnModalWindow(bool modalOpened = true)
    {
        base.OnModalWindow(modalOpened);
    }
    #endregion

    #region STRUCTS
    private enum Page
    {
        SelectAge = 0,
        Help,
        ParentalConsent,
        EnterEmail,
        WaitingForVerification,
        VerificationResent,
        VerificationResentSupport,
        NotMyEmail,
        ParentNotAvailable,
        ComeBackLater,
        Verified,
        NoAccess,
        /// <summary>
        /// Refresh has a Pages entry but no mapping in GetPageGameObjectByEnum.
        /// </summary>
        Refresh,
        YahooEmail,
    }


    /// <summary>
    /// Root objects assigned in the inspector, one per page. ShowPage activates one at a time.
    /// </summary>
    [System.Serializable]
    private class Pages
    {
        [SerializeField] internal GameObject selectAge;

        [SerializeField] internal GameObject help;

        [SerializeField] internal GameObject parentalConsent;

        [SerializeField] internal GameObject enterEmail;

        [SerializeField] internal GameObject waitingForVerification;

        [SerializeField] internal GameObject verificationResent;
        
        [SerializeField] internal GameObject verificationResentSupport;

        [SerializeField] internal GameObject notMyEmail;

        [SerializeField] internal GameObject parentNotAvailable;

        [SerializeField] internal GameObject comeBackLater;

        [SerializeField] internal GameObject verified;

        [SerializeField] internal GameObject noAccess;

        [SerializeField] internal GameObject refresh;

        [SerializeField] internal GameObject yahooEmail;
    }

    [System.Serializable]
    private class PageComponents
    {
        [SerializeField] internal Button continueButton;

        [SerializeField] internal TMP_InputField sendEmailInput;
        [SerializeField] internal TMP_InputField resendEmailInput;
        [SerializeField] internal GameObject sendEmailInvald;
        [SerializeField] internal GameObject resendEmailInvalid;
        [SerializeField] internal Slider ageSlider;
        [SerializeField] internal TextMeshProUGUI ageText;

        /// <summary>
        /// The token in each email text element that is replaced with the entered address.
        /// </summary>
        [SerializeField] internal string emailPlaceholder;
        [SerializeField] internal TextMeshProUGUI[] emailTextElements;
        /// <summary>
        /// Built on first use from the elements' original texts and reused as templates afterwards.
        /// </summary>
        internal List<string> emailStrings;
    }
    #endregion

}
