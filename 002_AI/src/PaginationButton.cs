/*
 * A UI button that remembers a target page and its list. create instantiates a prefab and
 * configures its PaginationButton, and SetPage asks the list to switch to the stored page.
 */
using UnityEngine;
public class PaginationButton : UnityEngine.UI.Button {
    private int m_targetPage;
    private LevelScrollList m_parentList;
    /// <summary>
    /// The base does nothing; subclasses override it to show the current-page highlight.
    /// </summary>
    public virtual void SetActive(bool isActive) {}
    public static GameObject create(LevelScrollList parentList, GameObject prefab, int pageNum) {
        var buttonObject = GameObject.Instantiate(prefab);
        buttonObject.GetComponent<PaginationButton>().Setup(parentList, pageNum);
        return buttonObject;
    }
    public void SetPage() {
        m_parentList?.SetPage(m_targetPage);
    }
    protected virtual void Setup(LevelScrollList parentList, int pageNum) {
        m_parentList = parentList;
        m_targetPage = pageNum;
    }

}
