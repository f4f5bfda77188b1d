/*
 * Serializable containers for inspector references: the prefabs used to build palettes and items,
 * and the scene objects the build tool shows. The hub and description accessors are fixed to the
 * PC hub and the mobile text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BuildToolPrefabs
{
  public GameObject PalettePrefab;
  public GameObject ItemPrefab;
}

[Serializable]
public class BuildToolComponents
{
  public GameObject palettes;
  public BuildToolHub hubPC;
  public BuildToolHub hubVR;
  public BuildToolDescriptionText descriptionPC;
  public BuildToolDescriptionText descriptionVR;
  public BuildToolDescriptionText descriptionMobile;
  public GameObject arrows;

  public BuildToolHub hub => hubPC;
  public BuildToolDescriptionText description => descriptionMobile;
}
