/*
 * Drives a button's cooldown visuals. Starting a cooldown fades the icon out, and a spin meter
 * fills from 0 to 1 over the duration while the icon fades back toward _alpha. At the end the icon
 * returns to full opacity and the meter fades away. SprintCooldown and FireCooldown take their
 * duration from the local player. EndCooldown is shared by normal completion, a zero duration, a
 * speed-buff interruption and OnEnable, and it raises _onCooledDown each time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class ButtonCooldown : MonoBehaviour {

  [SerializeField] protected Image buttonIcon;
  [Range(0,1)]
  [SerializeField] private float _alpha = 0.5f;
  [SerializeField] protected Image spinMeter;
  [SerializeField] private CooldownType cooldownType = CooldownType.FireCooldown;
  [SerializeField] UnityEvent _onCoolingStartDown;
  [SerializeField] UnityEvent _onCooledDown;
  protected const float DEFAULT_COOLDOWN_DURATION = 2f;
  Coroutine cooldownRoutine;
  internal bool cooling {get; private set;}

  public void SprintCooldown() {
    if (PlayerCharacter.localInstance == null) return;
    if (PlayerCharacter.localInstance.hasSpeedBuff) {
      return;
    }
    StartCooldown(PlayerCharacter.chargeCooldownDuration);
  }

  public void FireCooldown() {
    if (PlayerCharacter.localInstance != null && PlayerCharacter.localInstance.hasWeapon) {
      StartCooldown(PlayerCharacter.localInstance.CurrentWeapon.timeBetweenFire);
    }
  }

  public void StartCooldown(float t = DEFAULT_COOLDOWN_DURATION) {
    // A running cooldown is never restarted or extended by a second request.
    if (cooling) return;
    if (cooldownRoutine != null) StopCoroutine(cooldownRoutine);
    cooling = true;
    // A zero duration skips _onCoolingStartDown and goes straight to the cooled-down state and
    // event.
    if (t == 0) {
      EndCooldown();
      return;
    }

    _onCoolingStartDown.Invoke();
    FadeOut(buttonIcon, 0.15f);
    // Cancels any meter fade-out still running from a previous EndCooldown, so it cannot override
    // the alpha set next.
    LeanTween.cancel(spinMeter.gameObject);
    UGen.SetAlpha(spinMeter, _alpha);
    spinMeter.fillAmount = 0;
    cooldownRoutine = StartCoroutine(CooldownRoutine(t));
  }

  IEnumerator CooldownRoutine(float t) {
    var currentTime = 0f;
    var pc = PlayerCharacter.localInstance;
    while (currentTime < t) {
      // A SpeedCooldown is cut short as soon as the player gains the speed buff.
      if (cooldownType == CooldownType.SpeedCooldown && pc.hasSpeedBuff) {
        EndCooldown();
        yield break;
      }
      currentTime += Time.deltaTime;
      spinMeter.fillAmount = Mathf.Lerp(0, 1, currentTime/t);
      // Icon alpha is left alone for the first 0.15 s, the length of the fade-out started in
      // StartCooldown. With t = 2 and _alpha 0.5, at 1 s the meter reads 0.5 and the icon alpha
      // 0.25.
      if (currentTime > 0.15f) 
        UGen.SetAlpha(buttonIcon, Mathf.Lerp(0, _alpha, currentTime/t));
      yield return null;
    }
    EndCooldown();
  }

  void OnEnable() {
    // Enabling always resets to the cooled-down state and so raises _onCooledDown even when no
    // cooldown was running.
    EndCooldown();
  }

  void EndCooldown() {
    if (cooldownRoutine != null) StopCoroutine(cooldownRoutine);
    cooldownRoutine = null;
    
    _onCooledDown.Invoke();
    cooling = false;
    LeanTween.cancel(buttonIcon.gameObject);
    UGen.SetAlpha(buttonIcon, 1);
    FadeOut(spinMeter);
  }

  void FadeOut(Graphic g, float t = 0.25f) {
    // The tween is keyed to the graphic's GameObject, so LeanTween.cancel on that object stops it.
    LeanTween.value(g.gameObject, g.color.a, 0, t).setOnUpdate((float val) => {
      UGen.SetAlpha(g.gameObject.GetComponent<Graphic>(), val);
    });
  }

  void FadeIn(Graphic g, float t = 0.25f) {
    LeanTween.value(g.gameObject, g.color.a, 1, t).setOnUpdate((float val) => {
      UGen.SetAlpha(g.gameObject.GetComponent<Graphic>(), val);
    });
  }
}
