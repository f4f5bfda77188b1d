/*
 * Serializable holder for the hub's title, category and block count text fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class BuildToolHubComponents
{
  public TextMeshProUGUI title;
  public TextMeshProUGUI category;
  public TextMeshProUGUI blockCount;
}
