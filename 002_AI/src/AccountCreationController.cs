/*
 * Runs an account-creation form with a display name field, an email field and a subscribe toggle.
 * Each validator works in the same order: it clears that input's error list, reruns its checks,
 * records messages with AddError, and then calls UpdateErrorsDisplay to resize the layout and
 * recolor the field. ClearErrors shrinks the form group by the height that the previous errors
 * added, and UpdateErrorsDisplay grows it again, so the two calls must stay paired for each input.
 * Every error method looks inputs up in inputToErrors, so none of them work until Start has built
 * that map.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvviNex;

public class AccountCreationController : SingleMonoBehaviour<AccountCreationController>
{

    private const string required = "This field is required.";

    private const string containsProfanity = "Must not contain prohibited words.";

    private const string containsReservedWords = "Must not contain reserved words.";

    private const string emailInvalid = "This is not a valid email address.";

    private const string emailUnavailable = "This email address is unavailable.";

    /// <summary>
    /// The 3 and 20 limits in this text match the length check in ValidateDisplayName.
    /// </summary>
    private const string displayNameInvalidLength = "Must be between 3 and 20 characters long.";

    private const string displayNameInvalidCharacters = "This display name contains invalid characters.";

    private const string displayNameUnavailable = "This display name is unavailable.";

    /// <summary>
    /// This is the height each error message line adds. UpdateErrorsDisplay grows the layout by
    /// count × 20, and ClearErrors takes the same amount away.
    /// </summary>
    private const float baseErrorHeight = 20;

    /// <summary>
    /// Each child row must contain an "InputComponents/Input" object, because SelectNextInput looks
    /// it up by that path.
    /// </summary>
    public Transform form;

    public TMP_InputField displayNameInput;

    public TMP_InputField emailInput;

    public Toggle subscribeToggle;

    public GameObject genericError;

    public Button submitButton;

    private bool isDisplayNameValid = false;

    private bool isEmailValid = false;

    private bool hasUnknownError = false;

    /// <summary>
    /// Maps each of the two input fields to its current messages. Any other field used as a key
    /// throws KeyNotFoundException.
    /// </summary>
    private Dictionary<TMP_InputField, List<string>> inputToErrors;

    /// <summary>
    /// The component is looked up on the grandparent of this object every time it is read.
    /// </summary>
    private FaceCameraPeriodic periodic { get { return transform.parent.parent.gameObject.GetComponent<FaceCameraPeriodic>(); } }

    public Color validBorder = new Color(0, 1, 1, 1);

    public Color invalidBorder = new Color(1, 0, 0, 1);

    public Color defaultIcon = new Color(0.5f, 0.5f, 0.5f, 1);

    /// <summary>
    /// Both flags start false, so the form counts as invalid until both validators have run and
    /// passed.
    /// </summary>
    private bool isFormValid { get { return isEmailValid && isDisplayNameValid; } }

    private string displayNameVal { get { return displayNameInput.text; } }

    private string emailVal { get { return emailInput.text; } }

    private bool subscribeVal { get { return subscribeToggle.isOn; } }

    void Start()
    {
        inputToErrors = new Dictionary<TMP_InputField, List<string>>(2)
        {
            { displayNameInput, new List<string>() },
            { emailInput, new List<string>() },
        };

        // PrepopulateDisplayName has an empty body, so this call changes nothing.
        PrepopulateDisplayName();
    }

    void Update()
    {
    }

    public void OpenLoginWindow()
    {
        SingleWindow<LoginMenuController>.instance.Push(false);
    }

    public void PrepopulateDisplayName()
    {
    }

    /// <summary>
    /// Moves focus to the row after the focused one, or to the submit button once past the last
    /// counted row. Example: display name, email and toggle rows all active with the toggle
    /// interactable give maxIndex 3. With email focused, indexToSelect is 1 and value is 2, so the
    /// toggle is selected. If the toggle is not interactable, maxIndex is 2, and value 2 selects
    /// submit. With nothing focused, value is 0, which selects the first row.
    /// </summary>
    public void SelectNextInput()
    {
        int indexToSelect = -1;
        int maxIndex = 0;

        foreach (Transform child in form)
        {
            Transform formGroup = child.Find("InputComponents/Input");
            var inputField = formGroup.GetComponent<TMP_InputField>();
            if (inputField != null)
            {
                if (inputField.isFocused)
                {
                    // This uses the sibling index, so the counted rows are expected to sit at
                    // positions 0 to maxIndex-1 under the form.
                    indexToSelect = child.GetSiblingIndex();
                }
                if (child.gameObject.activeSelf)
                {
                    maxIndex++;
                }
            }
            var toggle = formGroup.GetComponent<Toggle>();
            if (toggle != null)
            {
                if (child.gameObject.activeSelf && toggle.interactable)
                {
                    maxIndex++;
                }
                // A Toggle has no focus flag, so its selection is read from the EventSystem.
                if (EventSystem.current.currentSelectedGameObject == toggle.gameObject)
                {
                    indexToSelect = child.GetSiblingIndex();
                }

            }
        }
        int value = indexToSelect + 1;
        Debug.Log(string.Format("indexToSelect: {0}", value));
        if (value >= maxIndex)
        {
            EventSystem.current.SetSelectedGameObject(submitButton.gameObject);
            return;
        }
        Transform selectionTarget = form.GetChild(value).Find("InputComponents/Input");
        EventSystem.current.SetSelectedGameObject(selectionTarget.gameObject);
    }

    /// <summary>
    /// Changes the toggle only when its state must flip. Any non-empty email text, valid or not,
    /// enables it with white visuals. Clearing the email unticks it, disables it and greys it out.
    /// </summary>
    public void UpdateSubscribeToggleState()
    {
        bool validContents = !emailVal.IsNullOrEmpty();
        var _subscribeToggle = subscribeToggle;
        if (validContents && !_subscribeToggle.IsInteractable())
        {
            _subscribeToggle.interactable = true;
            _subscribeToggle.transform.Find("Background/Border").GetComponent<Graphic>().color = Color.white;
            _subscribeToggle.transform.Find("Label").GetComponent<Graphic>().color = Color.white;
        }
        else if (!validContents && _subscribeToggle.IsInteractable())
        {
            _subscribeToggle.isOn = false;
            _subscribeToggle.interactable = false;
            _subscribeToggle.transform.Find("Background/Border").GetComponent<Graphic>().color = Color.gray;
            _subscribeToggle.transform.Find("Label").GetComponent<Graphic>().color = Color.gray;
        }
    }

    public void ToggleSubscribe()
    {
        subscribeToggle.isOn = !subscribeToggle.isOn;
    }

    /// <summary>
    /// An empty name passes here, because the required check lives in ValidateSubmission. Both
    /// checks can fail together: "ab" gets only the length error, "a__b" only the character error,
    /// and "!" gets both, which grows the row by 40.
    /// </summary>
    public void ValidateDisplayName()
    {
        TMP_InputField errorTargetInput = displayNameInput;
        ClearErrors(errorTargetInput);
        isDisplayNameValid = true;
        if (!displayNameVal.IsNullOrEmpty())
        {
            if (displayNameVal.Length < 3 || displayNameVal.Length > 20)
            {
                isDisplayNameValid = false;
                AddError(errorTargetInput, displayNameInvalidLength);
            }
            // Allows letters, digits, dot, underscore and hyphen. The lookahead rejects any two of
            // the punctuation characters next to each other, so "a.b_c" passes and "a.-b" fails.
            var regex = new Regex(@"^(?!.*[._-]{2})[a-zA-Z0-9._-]+$");
            if (!regex.IsMatch(displayNameVal))
            {
                isDisplayNameValid = false;
                AddError(errorTargetInput, displayNameInvalidCharacters);
            }
        }
        UpdateErrorsDisplay(errorTargetInput);
    }

    public void ValidateEmail()
    {
        TMP_InputField errorTargetInput = emailInput;
        ClearErrors(errorTargetInput);
        isEmailValid = true;
        if (!emailVal.IsNullOrEmpty())
        {
            var regex = new Regex(@"^[+a-zA-Z0-9._-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$");
            if (!regex.IsMatch(emailVal))
            {
                isEmailValid = false;
                AddError(errorTargetInput, emailInvalid);
            }
        }
        UpdateErrorsDisplay(errorTargetInput);
    }

    public void ClearErrors(TMP_InputField input)
    {
        var errors = inputToErrors[input];
        // This is the form group, three levels above the input. It is the same object that
        // UpdateErrorsDisplay reaches as errorSlotRt.parent.
        RectTransform rt = (RectTransform)input.transform.parent.parent.parent;
        var modifiedHeight = baseErrorHeight * errors.Count;
        // Removes the height added for the errors that are about to be cleared. For example, two
        // earlier errors shrink the group by 40. The error slot itself is not reset here, because
        // UpdateErrorsDisplay sets it to an absolute size.
        rt.sizeDelta = new Vector2(rt.rect.width, rt.rect.height - modifiedHeight);
        errors.Clear();
    }

    /// <summary>
    /// Resets the unknown-error flag and both lists but does not redraw anything;
    /// UpdateErrorsDisplay does that.
    /// </summary>
    public void ClearErrors()
    {
        hasUnknownError = false;
        ClearErrors(displayNameInput);
        ClearErrors(emailInput);
    }

    /// <summary>
    /// This only records the message; the text, sizes and colors change in UpdateErrorsDisplay.
    /// </summary>
    public void AddError(TMP_InputField input, string msg)
    {
        inputToErrors[input].Add(msg);
    }

    public bool HasErrors(TMP_InputField input)
    {
        var errors = inputToErrors[input];
        return errors.Count > 0;
    }

    public void UpdateErrorsDisplay()
    {
        UpdateGenericError();
        UpdateErrorsDisplay(displayNameInput);
        UpdateErrorsDisplay(emailInput);
    }

    public void UpdateErrorsDisplay(TMP_InputField input)
    {
        var errors = inputToErrors[input];
        RectTransform errorSlotRt = (RectTransform)input.transform.parent.parent;
        Image border = input.transform.parent.Find("Border").GetComponent<Image>();
        Image icon = input.transform.parent.Find("Icon").GetComponent<Image>();
        RectTransform formGroupRt = (RectTransform)errorSlotRt.parent;
        TextMeshProUGUI alert = errorSlotRt.Find("Alert").GetComponentInChildren<TextMeshProUGUI>();
        float originalHeight = 28;
        float modifiedHeight = (float)errors.Count * baseErrorHeight;
        // The slot is set absolutely (28 + 20 × count), but the group grows relative to its
        // current height. With one error the slot becomes 48 and the group gains 20, which
        // ClearErrors must take away before the next update.
        errorSlotRt.sizeDelta = new Vector2(errorSlotRt.rect.width, originalHeight + modifiedHeight);
        formGroupRt.sizeDelta = new Vector2(formGroupRt.rect.width, formGroupRt.rect.height + modifiedHeight);
        string msg = "";
        foreach (var error in errors)
        {
            msg = msg + error + "\n";
        }
        msg = msg.TrimEnd('\n');
        alert.text = msg;

        // With no errors the border always takes the valid color. The icon takes it only when the
        // field has text, and is grey when the field is empty.
        if (errors.Count < 1)
        {
            if (!input.text.IsNullOrEmpty())
            {
                icon.color = validBorder;
            }
            else
            {
                icon.color = defaultIcon;
            }
            border.color = validBorder;
        }
        else
        {
            icon.color = invalidBorder;
            border.color = invalidBorder;
        }
        // Deactivating and then reactivating the group runs OnDisable and OnEnable on its
        // components after the new sizes and text are set.
        formGroupRt.gameObject.SetActive(false);
        formGroupRt.gameObject.SetActive(true);
    }

    private void UpdateGenericError()
    {
        genericError.SetActive(false);
        genericError.SetActive(hasUnknownError);
    }

    public void ValidateSubmission()
    {
        // Clearing first also resets hasUnknownError. An empty name gets only the required error
        // and skips the other name checks, while the email check always runs.
        ClearErrors();
        if (displayNameVal.IsNullOrEmpty())
        {
            isDisplayNameValid = false;
            AddError(displayNameInput, required);
            UpdateErrorsDisplay(displayNameInput);
        }
        else
        {
            ValidateDisplayName();
        }
        ValidateEmail();
    }
}
