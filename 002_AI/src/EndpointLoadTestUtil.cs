using System.Diagnostics;

using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;

/// <summary>
/// Development tool that collects logged endpoint names and shows them in an input field for
/// copying.
/// </summary>
public class EndPointLoadTestUtil : SingleMonoBehaviour<EndPointLoadTestUtil>
{
    [SerializeField]
    private Components _components;

    #region Private Classes
    [System.Serializable]
    private class Components
    {
        [SerializeField]
        internal TMP_InputField endpointsCalledInput;

        [SerializeField]
        internal GameObject copySuccessful;
    }

    #endregion

    #region Editor

    [SerializeField, Multiline(20)]
    private string _calls;

    #endregion

    /// <summary>
    /// Static so calls logged before this object exists are kept and shown by Start.
    /// </summary>
    private static string _endpointsCalled;

    [SerializeField]
    private bool _formatAsCodeBlock;

    private void Start()
    {
        SingleMonoBehaviour<EndPointLoadTestUtil>.instance._components.endpointsCalledInput.text = _endpointsCalled;
        _calls = _endpointsCalled;
    }

    /// <summary>
    /// Calls to Log are removed by the compiler outside development builds and the editor,
    /// including argument evaluation.
    /// </summary>
    [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
    internal static void Log(string value)
    {
        // Newline only between entries, so there is no leading blank line.
        _endpointsCalled += (string.IsNullOrEmpty(_endpointsCalled) ? string.Empty : "\n") + value;

        if (SingleMonoBehaviour<EndPointLoadTestUtil>.instance != null)
        {
            SingleMonoBehaviour<EndPointLoadTestUtil>.instance._calls = _endpointsCalled;
            SingleMonoBehaviour<EndPointLoadTestUtil>.instance._components.endpointsCalledInput.text = _endpointsCalled;
        }
    }

    #region UE Events
    public void UE_CopyClipboard()
    {
        CopyToClipboard();
        _components.copySuccessful.SetActive(true);
    }

    public void UE_Clear()
    {
        ResetText();
    }

    #endregion

    [Button("Copy To Clipboard", ButtonSizes.Large)]
    private void CopyToClipboard()
    {
        string output = _endpointsCalled;

        if (_formatAsCodeBlock)
        {
            // Triple backticks wrap the text as a code block for pasting into chat tools.
            output = "```" + output + "```";
        }

#if UNITY_ANDROID && !UNITY_EDITOR
        new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard").CallStatic("setText", output);
#endif

        GUIUtility.systemCopyBuffer = output;

    }

    [Button("Reset", ButtonSizes.Large)]
    private void ResetText()
    {
        _calls = string.Empty;
        _endpointsCalled = string.Empty;
        _components.endpointsCalledInput.text = string.Empty;
    }
}
