/*
 * One feed row. SetData chooses the label text and the animator trigger from the hit type, and
 * ExecuteAnim shows the row, fires that trigger and starts a coroutine that fades it out.
 * ResetAnim stops the coroutine and any tween and hides the row, and it is called before each
 * reuse. SetData must run before ExecuteAnim, because the trigger is stored between the two calls.
 */
using System.Collections;
using System.Collections.Generic;
using MiniGame;
using TMPro;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using u;

public class HitFeedElement : MonoBehaviour
{
  [SerializeField]
  protected TextMeshProUGUI hitLabel, hitLabelShadow;

  [SerializeField]
  protected TextMeshProUGUI hitScore, hitScoreShadow;

  [SerializeField]
  protected CanvasGroup canvasGroup;

  [SerializeField]
  protected CanvasGroup animGroup;

  /// <summary>
  /// Written by SetData and read by ExecuteAnim.
  /// </summary>
  protected string currentAnimationTrigger;

  protected HitFeedData hitFeedData;

  /// <summary>
  /// Non-null while the show-then-fade coroutine is running.
  /// </summary>
  protected Coroutine hitAnim;

  public virtual void SetData(HitFeedData data)
  {
    this.hitFeedData = data;

    switch (data.hitType)
    {
      case HitType.Assist:
        SetLabel("Assist!");
        break;
      case HitType.Capture:
        SetLabel("Capture!");
        break;
      case HitType.Combo:
        SetCombo(data);
        break;
      case HitType.Domination:
        SetLabel("Domination!");
        break;
      case HitType.Dominated:
        SetLabel("Domninated!");
        break;
      case HitType.Hammer:
        SetLabel("Hammer Elimination!");
        break;
      case HitType.Kill:
        // A count above 1 uses the combo wording; the default -1 or a count of 1 shows
        // "Elimination!".
        if (data.comboNum > 1)
        {
          SetCombo(data);
        }
        else
        {
          SetLabel("Elimination!");
        }
        break;
      case HitType.Revenge:
        SetLabel("Revenge!");
        break;
      case HitType.TeamBuff:
        SetLabel("Team Buff!");
        break; 
      default:
        SetLabel("You're Awesome!");
        break;  
    }
    
    currentAnimationTrigger = GetAnimationTrigger(data);
  }

  /// <summary>
  /// For Kill, any count other than 1, 2 or 3, including the default -1, gives "t_MultiKill".
  /// Domination shares the Revenge trigger. Playground types use isAlternate to pick "t_special".
  /// Types not listed return an empty string.
  /// </summary>
  protected virtual string GetAnimationTrigger(HitFeedData data, bool isAlternate = false)
  {
    switch (data.hitType)
    {
      case HitType.Kill:
        {
          if (data.comboNum == 1)
          {
            return "t_SingleKill";
          }
          else if (data.comboNum == 2)
          {
            return "t_DoubleKill";
          }
          else if (data.comboNum == 3)
          {
            return "t_TripleKill";
          }
          else
          {
            return "t_MultiKill";
          }
        }
      case HitType.Capture:
        return "t_Capture";
      case HitType.Assist:
        return "t_Assist";
      case HitType.Domination:
        return "t_Revenge";
      case HitType.Revenge:
        return "t_Revenge";
      case HitType.Hammer:
        return "t_HammerKill";
        case HitType.TeamBuff:
        return "t_TeamBuff";
      case HitType.TagIt:
      case HitType.KeepAwayPickup:
      case HitType.KeepAwayDrop:
      case HitType.KeepAwayTransfer:
      case HitType.InfectionTag:
      case HitType.RampageIntro:
        {
          if (isAlternate)
          {
            return "t_special";
          }

          return "t_default";
        }
    }

    return string.Empty;
  }

  public void ResetAnim()
  {
    // Stopping the coroutine and cancelling the tween first keeps an earlier fade from hiding the
    // row after it is reused.
    if (hitAnim != null)
    {
      StopCoroutine(hitAnim);
      hitAnim = null;
    }

    LeanTween.cancel(canvasGroup.gameObject);

    CanvasHider.SetAlpha0(canvasGroup);
  }

  /// <summary>
  /// The Animator is optional; without one, only the alpha and the fade coroutine apply.
  /// </summary>
  public void ExecuteAnim()
  {
    ResetAnim();

    CanvasHider.SetAlpha1(canvasGroup);
    Animator animator = GetComponent<Animator>();
    if (animator != null)
    {
      animator.enabled = true;
      animator.SetTrigger(currentAnimationTrigger);
    }

    hitAnim = StartCoroutine(ExecuteHitAnim());
  }

  void SetCombo(HitFeedData data)
  {
    // The "Streak" sound plays on every combo label, whatever the count.
    MasterAudio.PlaySoundAndForget("Streak");

    int combo = data.comboNum;

    // Example: 5 gives "5x Elimination!"; a count of 1 or less gives "Kill!".
    if (combo > 3)
    {
      SetLabel($"{combo}x Elimination!");
    }
    else if (combo == 3)
    {
      SetLabel("Triple Elimination!");
    }
    else if (combo == 2)
    {
      SetLabel("Double Elimination!");
    }
    else
    {
      SetLabel("Kill!");
    }
  }

  /// <summary>
  /// A positive size is written to both labels and stays set on this pooled entry for later items.
  /// </summary>
  protected void SetLabel(string txt, int fontSize = -1)
  {
    if (fontSize > 0)
    {
      SetFontSize(ref hitLabel, fontSize);
      SetFontSize(ref hitLabelShadow, fontSize);
    }

    hitLabel.SetText(txt);
    hitLabelShadow.SetText(txt);
  }

  /// <summary>
  /// The null check lets a row work without a shadow label.
  /// </summary>
  private void SetFontSize(ref TextMeshProUGUI label, int fontSize)
  {
    if (label != null)
    {
      label.fontSize = fontSize;
      label.fontSizeMin = fontSize;
      label.fontSizeMax = fontSize;
    }
  }

  protected void SetScore(string txt)
  {
    hitScore.SetText(txt);
    hitScoreShadow.SetText(txt);
  }

  private IEnumerator ExecuteHitAnim()
  {
    // The row stays fully visible for 2.5 seconds and then fades over 0.25 seconds, 2.75 seconds
    // in all.
    yield return new WaitForSeconds(2.5f);


    LeanTween.alphaCanvas(canvasGroup, 0f, 0.25f);

    yield return new WaitForSeconds(0.25f);

    hitAnim = null;
  }
}
