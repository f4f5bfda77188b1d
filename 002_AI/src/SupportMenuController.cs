/*
 * Support menu window with no behavior beyond its SingleWindow base.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SupportMenuController : SingleWindow<SupportMenuController>
{
}
