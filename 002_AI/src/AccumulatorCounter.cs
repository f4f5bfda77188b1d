/*
 * Fades a canvas group in, holds it visible for a countdown, then fades it out, all as one
 * restartable sequence on a single routine. StartAccumulatorCounter acts according to
 * animationState. From None it builds a fresh sequence. During FadeIn it ignores the call. During
 * Waiting it refills the countdown. During FadeOut it restarts the fade-in from the current alpha.
 * WaitRoutine moves the state on to Waiting and then FadeOut, and finishing or stopping the
 * routine sets it back to None with alpha 0.
 */
using System.Collections;
using UnityEngine;
using EvviNex.TRoutines;

public class AccumulatorCounter : EvviNex.UI.BellaRenUIBaseBehaviour
{
	public enum AnimationState
	{
		None,
		FadeIn,
		Waiting,
		FadeOut,
	}

	private AnimationState animationState = AnimationState.None;
	
	public void StartAccumulatorCounter()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.enabled = false;
		}
		
		// if no tween is playing the start the default 
		if (animationState == AnimationState.None)
		{
			StartAccumulatorCounterTRoutine();
		}
		else if (animationState == AnimationState.FadeIn)
		{
			// if the fade in is happening then ignore this call
			return;
		}
		else if (animationState == AnimationState.Waiting)
		{
			// if already waiting then restart wait
			accumulatorTRoutine.Pause();
			// Refilling the counter while the routine is paused restarts the whole hold: with 1
			// second left, another call gives 3 more whole seconds before the fade-out.
			waitPeriodCounter = waitPeriod;
			accumulatorTRoutine.Resume();
		}
		else if (animationState == AnimationState.FadeOut)
		{
			// Passing the current alpha makes the fade-in continue from where the fade-out had
			// reached, for example from 0.4 up to 1, with no drop to 0.
			StartAccumulatorCounterTRoutine(CanvasGroup.alpha);
		}
	}

	private void StartAccumulatorCounterTRoutine(float startAlpha = 0)
	{
		CanvasGroup canvasGroup = CanvasGroup;

		// Fade in tween
		Tween fadeInTween = TRoutine.CreateAlphaFadeTween(ref canvasGroup, startAlpha, 1, fadeTime: 0.5f);

		// Fade out tween, plays after the wait period
		Tween fadeOutTween = TRoutine.CreateAlphaFadeOutTween(ref canvasGroup, fadeTime: 0.5f).OnComplete(OnAnimationCompleteOrStopped);
		animationState = AnimationState.FadeIn;
		
		// sequencing the above tweens 
		Sequence sequence = Sequence.Create(fadeInTween).Then(WaitRoutine()).Then(fadeOutTween);
		// The counter is refilled before the sequence starts, so WaitRoutine always counts down
		// the full waitPeriod.
		ResetWaitCounter();
		
		// starting the sequence
		accumulatorTRoutine = accumulatorTRoutine.Restart(HUDMatch.instance, sequence).OnStop(OnAnimationCompleteOrStopped);
	}
	
	private IEnumerator WaitRoutine()
	{
		animationState = AnimationState.Waiting;
		// The countdown moves in whole-second steps, so a waitPeriod of 3 holds for three
		// one-second waits.
		while (waitPeriodCounter > 0)
		{
			yield return TRoutine.WaitSeconds(1);
			waitPeriodCounter--;
		}
		animationState = AnimationState.FadeOut;
	}

	private void ResetWaitCounter()
	{
		waitPeriodCounter = waitPeriod;
	}
	
	private void OnAnimationCompleteOrStopped()
	{
		animationState = AnimationState.None;
		CanvasHider.SetAlpha0(CanvasGroup);
	}
	
	public void ResetAnimTRoutine()
	{
		// Stopping happens only while the routine plays, but alpha is zeroed in every case.
		if (accumulatorTRoutine.IsPlaying)
		{
			accumulatorTRoutine.Stop();
			OnAnimationCompleteOrStopped();
			ResetWaitCounter();
		}
		
		CanvasHider.SetAlpha0(CanvasGroup);
	}

	private TRoutine accumulatorTRoutine = TRoutine.Null;

	private const float waitPeriod = 3;
	private float waitPeriodCounter = 0;
	
}
