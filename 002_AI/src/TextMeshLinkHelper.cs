/*
 * On a click, finds the TextMesh Pro link under the pointer as seen by the UI camera and opens
 * that link's ID as a URL.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextMeshLinkHelper : MonoBehaviour, IPointerClickHandler
{

    private TextMeshProUGUI _textMeshProUGUI;

    private void Awake()
    {
        _textMeshProUGUI = gameObject.GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_textMeshProUGUI, pointerEventData.position, CameraManager.uiCamera);
        // A negative index means no link was hit, so a click elsewhere on the text does nothing.
        if (linkIndex >= 0)
        {
            TMP_LinkInfo linkInfo = _textMeshProUGUI.textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
