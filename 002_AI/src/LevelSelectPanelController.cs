/*
 * Declares a SingleWindow subclass with no members, so all of its behaviour is inherited.
 */
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectPanelController : SingleWindow<LevelSelectPanelController>
{
}
