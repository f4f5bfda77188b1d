/*
 * Runs a modal message box with one or two buttons. Each open call hides the secondary text,
 * resets the message color, fills the labels and stores the accept and reject callbacks, then
 * pushes the modal, fades the splash screen and rebuilds the layout. The button handlers pop the
 * modal, clear the stored callback and only then invoke it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public class AvatarDialogBox : SingleModalContent<AvatarDialogBox>
{
  [SerializeField] private Color defaultTextColor = Color.white;
  [SerializeField] private TextMeshProUGUI messageField;
  [SerializeField] private TextMeshProUGUI secondaryText;
  [SerializeField] private TextMeshProUGUI acceptLabel;
  [SerializeField] private TextMeshProUGUI rejectLabel;

  [SerializeField] private Button acceptButton;
  [SerializeField] private Button rejectButton;

  [SerializeField] GameObject cancelButton;
  private Action acceptBehavior;
  private Action rejectBehavior;

  public void OpenNotification(string messageText, Action onAccept = null, string acceptText = "")
  {
    if( secondaryText != null )
    {
      secondaryText.gameObject.SetActive(false);
    }
    messageField.color = defaultTextColor; // reset message field to defualt color.

    // A null or empty label becomes "Okay". Open has no such default for acceptText, only for
    // rejectText.
    if( acceptText.IsNullOrEmpty() )
      acceptText = "Okay";
    OnOpen();

    // Notifications show only the accept button. ConfigureButtons then gets an empty reject label
    // and a null reject callback.
    rejectButton.gameObject.SetActive( false );

    ConfigureButtons(messageText, onAccept, acceptText);
    Push();
    SingleMonoBehaviour<SplashScreen>.instance?.FadeOut();
    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
  }

  public void Open(string messageText, Action onAccept, string acceptText, Action onReject = null, 
    string rejectText = "", bool canCancel = false)
  {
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
    // cancelButton is optional; an unassigned one is skipped and its state stays as it was.
    if(cancelButton)
      cancelButton.SetActive(canCancel);

    Push();
    SingleMonoBehaviour<SplashScreen>.instance?.FadeOut();
    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
  }
  public void SetMessageTextColor(Color c)
  {
    messageField.color = c;
  }

  public void UseSecondaryText()
  {
    if( secondaryText != null )
    {
      secondaryText.gameObject.SetActive( true );
    }

    LayoutRebuilder.ForceRebuildLayoutImmediate( GetComponent<RectTransform>() );
  }

  /// <summary>
  /// Overwrites both stored callbacks on every open, so callbacks from an earlier open never
  /// survive into the next one.
  /// </summary>
  void ConfigureButtons(string messageText, Action onAccept, string acceptText,
                        Action onReject = null, string rejectText = "")
  {
    this.messageField.SetText(messageText);
    this.acceptBehavior = onAccept;
    this.rejectBehavior = onReject;
    this.acceptLabel.SetText(acceptText);
    this.rejectLabel.SetText(rejectText);
  }
  public void EscapeBehavior() => ExecuteOnReject();
  public void ExecuteOnAccept()
  {
    Pop();
    // The callback is copied and cleared before it runs. If the callback reopens the box, the new
    // accept callback it stores is not wiped afterwards.
    var action = acceptBehavior;
    acceptBehavior = null;
    action?.Invoke();
  }

  public void ExecuteOnReject()
  {
    Pop();
    var action = rejectBehavior;
    rejectBehavior = null;
    action?.Invoke();
  }

  void OnOpen()
  {
    // As the last sibling, this box draws above the other children of its parent.
    transform.SetAsLastSibling();
  }

  void Start()
  {
    if( GetComponent<Canvas>() != null )
    {
      GetComponent<Canvas>().worldCamera = UIManager.uiCamera;
    }
  }

  /// <summary>
  /// Each enable gives the box's own canvas its own sorting in the "2.2 Text" layer, if a Canvas is
  /// on this object.
  /// </summary>
  protected void OnEnable()
  {
    if( GetComponent<Canvas>() != null )
    {
      GetComponent<Canvas>().overrideSorting = true;
      GetComponent<Canvas>().sortingLayerName = "2.2 Text";
    }
  }
}
