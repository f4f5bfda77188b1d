/*
 * Finds a RadialMenu among its parents at Start and disables itself with a warning if there is
 * none. OnSelect records the item as the menu's selected item, and OnDeselect as its previous
 * selected item, while tracking its own selected flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RadialMenuItem : MonoBehaviour, IEventSystemHandler {
  private bool m_isSelected;
  private RadialMenu m_menu;

  public bool isSelected {
    get { return m_isSelected; }
  }

  public RadialMenu menu { get { return m_menu; } }

  void Start () {
    m_menu = gameObject.GetComponentInParent<RadialMenu>();
    if (m_menu == null)
    {
      enabled = false;
      Debug.LogWarning("RadialMenuItem disabled on the GameObject named " + gameObject.name + ":"
          + " The RadialMenuItem script requires a parent object with the RadialMenu script.");
    }
  }

  public void OnSelect() {
    menu.selectedItem = this;
    m_isSelected = true;
  }

  public void OnDeselect() {
    menu.prevSelectedItem = this;
    m_isSelected = false;
  }
}
