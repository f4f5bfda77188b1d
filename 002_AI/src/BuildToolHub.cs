/*
 * Shows the build budget. Each frame it recounts the costed blocks, per player id in outpost
 * builds and overall otherwise, and turns the count red once it reaches the maximum. The maximum
 * is read from ConstructionManager whenever the hub is enabled. Title and category setters write
 * straight to their text fields.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using DarkTonic.MasterAudio;

public class BuildToolHub : MonoBehaviour
{
  public CanvasGroup canvasGroup;
  public MeterFill buildCountMeter;
  public BuildToolHubComponents components;

  private string m_title;
  private string m_category;
  private int m_currentBlockCount;
  private int m_maxBlockCount;

  public string title
  {
    get => m_title;
    set
    {
      m_title = value;
      components.title.text = m_title;
    }
  }

  public string category
  {
    get => m_category;
    set
    {
      m_category = value;
      components.category.text = m_category;
    }
  }

  public int currentBlockCount
  {
    get => m_currentBlockCount;
    set
    {
      // Change-checked, so the text and meter are rebuilt only when a count actually changes
      // rather than every frame.
      if (value == m_currentBlockCount) return;
      m_currentBlockCount = value;
      UpdateBlockCount();
    }
  }

  public int maxBlockCount
  {
    get => m_maxBlockCount;
    set
    {
      if (value == m_maxBlockCount) return;
      m_maxBlockCount = value;
      UpdateBlockCount();
    }
  }

  void Update()
  {
    if (components.blockCount == null) return;

    int ugrid = PlayerCharacter.localInstance.GetUgid();
    if (GameStateManager.IsBuildOutpost)
    {
      currentBlockCount = ConstructionManager.GetCostedBlockCountByUgid(ugrid);
    }
    else
    {
      currentBlockCount = ConstructionManager.GetCostedBlockCount();
    }

    // At or over budget the count turns red: 120 of 120 is red, while 119 of 120 stays black.
    if (currentBlockCount >= maxBlockCount)
    {
      components.blockCount.color = ColorManager.colorMap["red"];
      return;
    }
    components.blockCount.color = Color.black;
  }

  void OnEnable()
  {
    maxBlockCount = ConstructionManager.GetMaxBlockCost();
  }

  /// <summary>
  /// Shows "current / max", for example "30 / 120", and fills the meter to 30/120 = 0.25. The meter
  /// is skipped when max is 0.
  /// </summary>
  private void UpdateBlockCount()
  {
    if (components.blockCount != null)
      components.blockCount.text = currentBlockCount + " / " + maxBlockCount;
    if (buildCountMeter != null && maxBlockCount != 0)
      buildCountMeter.SetMeter((float)currentBlockCount / (float)maxBlockCount);
  }
}
