/*
 * Each setter stores its string and writes it straight to the matching TextMeshPro field in
 * components, so the UI shows the last value set and the getters return the stored copy. The
 * components must be assigned in the inspector before any setter runs.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Holds the supertext, label and description shown
/// for the currently chosen build tool item.
/// </summary>
public class BuildToolDescriptionText : MonoBehaviour
{
  public BuildToolDescriptionTextComponents components;

  private string m_supertext;
  private string m_label;
  private string m_description;

  public static int supertextAltSize => 8;

  public string supertext
  {
    get => m_supertext;
    set
    {
      m_supertext = value;
      components.supertext.text = m_supertext;
    }
  }

  public string label
  {
    get => m_label;
    set
    {
      m_label = value;
      components.label.text = m_label;
    }
  }

  public string description
  {
    get => m_description;
    set
    {
      m_description = value;
      components.description.text = value;
    }
  }
}

[Serializable]
public class BuildToolDescriptionTextComponents
{
  public TextMeshProUGUI supertext;
  public TextMeshProUGUI label;
  public TextMeshProUGUI description;
}
