/*
 * A pagination button that shows its page number as TextMeshPro text, turning cyan and underlined
 * when active and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Photon.Realtime;

[RequireComponent(typeof(TextMeshProUGUI))]
public class NumberedPaginationButton : PaginationButton {
    private TextMeshProUGUI label;
    protected override void Setup(LevelScrollList parentList, int pageNum) {
        // The label shows the one-based number while the stored target is zero-based. For example,
        // label "3" targets page 2.
        base.Setup(parentList, pageNum - 1);
        label = GetComponent<TextMeshProUGUI>();
        // A negative pageNum marks a gap and is shown as an ellipsis.
        if (pageNum < 0)
            label.text = "...";
        else 
            label.text = pageNum.ToString();
    }


    /// <summary>
    /// Rewrites the label from its current text with any existing underline tags removed around
    /// the number.
    /// </summary>
    public override void SetActive(bool isActive) {
        var number = label.text.Replace("<u>", "").Replace("</u>", "");
        if (isActive) {
            label.color = ColorManager.colorMap["cyan"];
            label.SetText($"<u>{number}</u>");
        } else {
            label.color = ColorManager.colorMap["white"];
            label.SetText($"{number}");
        }
    }
}
