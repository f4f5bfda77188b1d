/*
 * Runs the shared modal dialog for confirmations, notifications and errors. Each open path resets
 * button state, the secondary text and the message color, then fills labels and callbacks. It then
 * pushes the modal, fades the splash screen, ends the network problem display and rebuilds the
 * layout. The error variants open through those same paths and then set IsError, which updates
 * ModalWindow's canvas. While an error dialog is open, every open call logs and returns. Accept
 * and reject disable both buttons, pop unless DontCloseOnAccept was called, clear the stored
 * callback and then invoke it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public class DialogBox : SingleModalContent<DialogBox>
{
  [SerializeField] Color defaultTextColor = Color.white;
  [SerializeField] Color secondaryTextColor = Color.gray;
  [SerializeField] private TextMeshProUGUI messageField;
  [SerializeField] private TextMeshProUGUI secondaryText;
  [SerializeField] private TextMeshProUGUI acceptLabel;
  [SerializeField] private TextMeshProUGUI rejectLabel;

  [SerializeField] private Button acceptButton;
  [SerializeField] private Button rejectButton;

  [SerializeField] GameObject cancelButton;

  /// <summary>
  /// Every open resets this to true; DontCloseOnAccept clears it, and it governs reject as well as
  /// accept.
  /// </summary>
  private bool closeOnAccept = true;
  string previousErrorMessage = "";
  bool isError;
  private Action acceptBehavior;
  private Action rejectBehavior;
  private Action cancelBehavior;
  private Canvas canvas;
  /// <summary>
  /// Set back to 0, and previousErrorMessage to empty, whenever an error dialog opens without the
  /// Retry/Quit label pair.
  /// </summary>
  int errorRetryCount = 0;

  public static string serverMaintMsg = "We are currently undergoing routine server maintenance.";
  public static DateTime maintEndTime = System.DateTime.Now;
  /// <summary>
  /// One hour after maintEndTime; for example, an end time of 14:00 gives 15:00.
  /// </summary>
  public static DateTime maintEndTimeRange { get { return maintEndTime + new System.TimeSpan( 1, 0, 0 ); } }

  public bool IsError {
    get { return isError; }
    set
    {
      isError = value;
      SingleWindow<ModalWindow>.instance?.UpdateCanvas( isError );
    }
  }
  /// <summary>
  /// This is the guard every open method checks before doing anything.
  /// </summary>
  public bool IsErrorAndOpen { get { return IsError && isOpen; } }
  public Canvas Canvas { get { return GetCanvas(); } }

  private Canvas GetCanvas()
  {
    // Looked up once on the object or its parents, then cached.
    if ( canvas == null )
      canvas = GetComponentInParent<Canvas>();

    return canvas;
  }

  public override void Pop()
  {
    Debug.Log( "Dialog Window Popped!" );
    base.Pop();
  }

  public static void Fatal( string message )
  {
    // Unity's object truth test: with no dialog instance yet, the message is only logged.
    if ( !SingleModalContent<DialogBox>.instance )
    {
      Debug.LogError( "Fatal:Too early " + message );
      return;
    }

    // The dialog is opened on the Unity thread, and its accept button quits through
    // StatisticsManager.Quit.
    SyncContext.RunOnUnityThread( delegate ()
     {
      SingleModalContent<DialogBox>.instance.OpenErrorNotification( message, StatisticsManager.Quit );
     } );
  }
  void ConfigureButtons ( string messageText, Action onAccept, string acceptText,
                        Action onReject = null, string rejectText = "" )
  {
    this.messageField.SetText ( messageText );
    this.acceptBehavior = onAccept;
    this.rejectBehavior = onReject;
    this.acceptLabel.SetText ( acceptText );
    this.rejectLabel.SetText ( rejectText );
  }

  public void Open ( string messageText, Action onAccept, string acceptText, Action onReject = null,
    string rejectText = "", bool canCancel = false, Action onCancel = null )
  {
    if (IsErrorAndOpen)
    {
      Debug.LogError("Error Dialog is Open! Will not open normal dialog. New Incoming message text: " + messageText);
      return;
    }

      // Going through the setter also switches ModalWindow's canvas back to the non-error state.
      IsError = false;
    closeOnAccept = true;
    acceptButton.interactable = true;
    rejectButton.interactable = true;
    if (secondaryText != null)
    {
      secondaryText.gameObject.SetActive(false);
    }
    messageField.color = defaultTextColor; // reset message field to defualt color.

    if (rejectText.IsNullOrEmpty())
      rejectText = "No";
    OnOpen();

    rejectButton.gameObject.SetActive( true );

    ConfigureButtons(messageText, onAccept, acceptText, onReject, rejectText);
    if(cancelButton)
      cancelButton.SetActive(canCancel);
    
    Push();
    SingleMonoBehaviour<SplashScreen>.instance?.FadeOut();

    NetworkConnectivityView.EndProblem();
    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

    // Removes the previous cancel callback first so listeners from earlier opens do not remain.
    if ( cancelBehavior != null )
    {
      SingleWindow<ModalWindow>.instance?.closeButton.onClick.RemoveListener ( cancelBehavior.Invoke );
      cancelBehavior = null;
    }
    if ( onCancel != null )
    {
      // A new cancel callback is hooked to ModalWindow's close button and remembered, so the next
      // open can remove it.
      SingleWindow<ModalWindow>.instance?.closeButton.onClick.AddListener    ( onCancel.Invoke );
      cancelBehavior = onCancel;
    }
  }

  void OnOpen()
  {
    transform.SetAsLastSibling();
  }
  public void OpenNotification( string messageText, Action onAccept = null, string acceptText = "" )
  {
    if (IsErrorAndOpen)
    {
      Debug.LogError("Error Dialog is Open! Will not open  notification dialog. New Incoming message text: " + messageText);
      return;
    }

      IsError = false;
    closeOnAccept = true;
    acceptButton.interactable = true;
    rejectButton.interactable = true;
    if( secondaryText != null )
    {
      secondaryText.gameObject.SetActive(false);
    }
    messageField.color = defaultTextColor; // reset message field to defualt color.

    if( acceptText.IsNullOrEmpty() )
      acceptText = "Okay";
    OnOpen();

    rejectButton.gameObject.SetActive( false );
   
    ConfigureButtons( messageText, onAccept, acceptText );
    Push();
    SingleMonoBehaviour<SplashScreen>.instance?.FadeOut();

    NetworkConnectivityView.EndProblem();
    LayoutRebuilder.ForceRebuildLayoutImmediate( GetComponent<RectTransform>() );
  }

  public void OpenErrorDialog ( string messageText, Action onAccept,
    string acceptText = "Okay", Action onReject = null,
    string rejectText = "", bool canCancel = false )
  {

    // The error canvas is set even when the guard below returns early.
    SingleWindow<ModalWindow>.instance?.UpdateCanvas( true );

    // Dont open it again if its already open and not resolved.
    if( IsErrorAndOpen )
    {
      Debug.LogError( "Non-Fatal Error Dialog is Already Open! Will not open again. New Incoming Error message text: " + messageText );
      return;
    }

    bool lastTry = false;
    // The Retry/Quit label pair marks a last try. For that pair the Quit button is hidden after
    // opening, leaving only Retry.
    if ( acceptText == "Retry" && rejectText == "Quit" )
    {
      lastTry = true;
    }
    else
    {
      errorRetryCount = 0;
      previousErrorMessage = "";
    }

    // Other windows are popped before the error opens.
    NetworkManager.instance?.PopWindowsOnNetworkError();
    Debug.LogError( messageText );

    // Open resets IsError to false, so the flag is set only after the dialog is open. The null
    // onCancel removes any earlier cancel listener.
    Open( messageText, onAccept, acceptText, onReject, rejectText, canCancel, null );
    IsError = true;
    // Error dialogs can be closed only through their own buttons.
    SingleWindow<ModalWindow>.instance.HideDismissButton();

    if(lastTry)
    {
    rejectButton.gameObject.SetActive(false);
    }
  }

    private void SetPlatformDependantComponents()
    {
  }

  public void OpenErrorNotification( string messageText, Action onAccept, string acceptText = "Okay" )
  {
    if( IsErrorAndOpen )
    {
      Debug.LogError( "Fatal Error Notification Dialog is Already Open! Will not open again. New Incoming Error message text: " + messageText );
      return;
    }

    NetworkManager.instance?.PopWindowsOnNetworkError();
    Debug.LogError( messageText );

    // OpenNotification clears IsError, so it is set again right after.
    OpenNotification( messageText, onAccept, acceptText );
    IsError = true;
    SetPlatformDependantComponents();
    SingleWindow<ModalWindow>.instance.HideDismissButton();
    // The overmap screen view and both HUDs are hidden behind the error.
    OvermapManager.instance?.EnableScreenSpaceView( false );
    HUDBase.instance?.SetVisible( false );
    HUDMatch.instance?.SetVisible( false );
  }

  public void SetMessageTextColor(Color c)
  {
    messageField.color = c;
  }

  public void UseSecondaryText(string msg, Color? color = null)
  {
    if( secondaryText == null )
    {
      Debug.LogError("Dialog box is missing secondary text!");
      return;
    }

    secondaryText.SetText(msg);
    // Without a color argument, secondaryTextColor is used, which defaults to gray.
    secondaryText.faceColor = color ?? secondaryTextColor;
    secondaryText.gameObject.SetActive(true);

    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
  }

  public void DontCloseOnAccept()
  {
    closeOnAccept = false;
  }

  public void EscapeBehavior() => ExecuteOnReject();
  public void ExecuteOnAccept()
  {
    // Both buttons stay non-interactable until the next open call makes them interactable again.
    acceptButton.interactable = false;
    rejectButton.interactable = false;
    if (closeOnAccept)
    {
      Pop();
    }
    // The callback is copied and cleared before it runs, so a callback that reopens the dialog
    // keeps its new callback.
    Action behavior = acceptBehavior;
    acceptBehavior = null;
    behavior?.Invoke();
  }

  public void ExecuteOnReject()
  {
    acceptButton.interactable = false;
    rejectButton.interactable = false;
    // Reject follows closeOnAccept too, so after DontCloseOnAccept neither button pops the dialog.
    if (closeOnAccept)
    {
      Pop();
    }
    Action behavior = rejectBehavior;
    rejectBehavior = null;
    behavior?.Invoke();
  }
}
