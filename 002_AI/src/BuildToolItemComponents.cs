/*
 * Serializable holder for a slice's fill and stroke graphics and its block object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class BuildToolItemComponents
{
  public PolygonGraphicFill sliceFill;
  public PolygonGraphicStroke sliceStroke;
  public GameObject block;
}
