/*
 * Abstract asset base for build tool items: subclasses supply the text and build the item's object
 * for either a tool item or a palette item. IsUnlocked accepts every player level unless a
 * subclass overrides it.
 */
using UnityEngine;
using Photon.Pun;
using DarkTonic.MasterAudio;

public abstract class BuildToolItemMetadata : ScriptableObject
{
  public abstract string itemType { get; }
  public abstract string label { get; }
  public abstract string description { get; }
  public abstract GameObject Create(BuildToolItem item);
  public abstract GameObject Create(BuildPaletteItem item);
  public abstract void RegisterSelf();

  public virtual bool IsUnlocked(int playerLevel)
  {
    return true;
  }
}
