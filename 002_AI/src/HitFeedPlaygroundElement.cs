/*
 * Builds the text for playground feed events from the target and aggressor names, using "You"
 * wording when the target's name equals the local player's name. The same local-target flag picks
 * the alternate animation trigger.
 */
using MiniGame;
using UnityEngine;
using u;
using EvviNex;

public class HitFeedPlaygroundElement : HitFeedElement
{
  public override void SetData(HitFeedData data)
  {
    this.hitFeedData = data;

    // The as cast gives null for plain HitFeedData, so this needs PlaygroundFeedData and an
    // existing local player.
    PlaygroundFeedData playgroundData = data as PlaygroundFeedData;
    bool isLocalTarget = playgroundData.targetName.Equals(PlayerCharacter.localInstance.GetName());

    switch (data.hitType)
    {
      case HitType.KeepAwayDrop:
        if (isLocalTarget)
        {
          SetLabel("You dropped the ball");
        }
        else
        {
          SetLabel(playgroundData.targetName + " dropped the ball");
        }
        break;
      case HitType.KeepAwayPickup:
        if (isLocalTarget)
        {
          SetLabel("You've picked up the ball");
        }
        else
        {
          SetLabel(playgroundData.targetName + " has the ball");
        }
        break;
      // The target is named as the one who stole the ball from the aggressor.
      case HitType.KeepAwayTransfer:
        if (isLocalTarget)
        {
          SetLabel("You stole the ball from " + playgroundData.aggressorName);
        }
        else
        {
          SetLabel(playgroundData.targetName + " stole the ball from " + playgroundData.aggressorName);
        }
        break;
      case HitType.TagIt:
        if (isLocalTarget)
        {
          SetLabel("You're it");
        }
        else
        {
          SetLabel(playgroundData.targetName + " is It!");
        }
        break;
      // Checked in order: the local player infected, then no aggressor named, then a named
      // aggressor.
      case HitType.InfectionTag:
        if (isLocalTarget)
        {
          SetLabel(" You are now infected! Hit other players to spread infection.");
        }
        else if (playgroundData.aggressorName.IsNullOrEmpty())
        {
          SetLabel(playgroundData.targetName + " is now infected! Run Away!");
        }
        else
        {
          SetLabel(playgroundData.aggressorName + " infected " + playgroundData.targetName);
        }
        break;
      case HitType.RampageIntro:
        // Sets a 96 size on both labels, and the pooled entry keeps that size afterward.
        SetLabel("Let the Rampage begin...\ndestroy everything you can!", 96);
        break;
      default:
        SetLabel("You're Awesome!");
        break;
    }

    // True for a local target, which gives "t_special" for playground types.
    currentAnimationTrigger = GetAnimationTrigger(data, isLocalTarget);
  }
}
