/*
 * Shows, hides or flips the AdminMenu child panel. The input and dropdown properties look up their
 * components by child path on every read.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

public class AdminMenuController : SingleMonoBehaviour<AdminMenuController>
{
  /// <summary>
  /// Nothing is cached. If the child path is not found, Find returns null and the GetComponent call
  /// throws.
  /// </summary>
  InputField inputMessage { get { return transform.Find("AdminMenu/inputMessage").GetComponent<InputField>(); } }
  InputField inputTo { get { return transform.Find("AdminMenu/inputTo").GetComponent<InputField>(); } }
  Dropdown to { get { return transform.Find("AdminMenu/to").GetComponent<Dropdown>(); } }
  Dropdown players { get { return transform.Find("AdminMenu/players").GetComponent<Dropdown>(); } }

  public void Show(bool visible)
  {
    transform.Find("AdminMenu").gameObject.SetActive(visible);
  }

  public void Close()
  {
    Show(false);
  }

  public void Toggle()
  {
    GameObject admin_panel = transform.Find("AdminMenu").gameObject;
    // This flips activeSelf, the panel's own flag, even when a parent keeps the panel hidden.
    admin_panel.SetActive(!admin_panel.activeSelf);
  }
}
