/*
 * A MonoBehaviour that exercises the TRoutine coroutine library. Start initialises global
 * settings, launches a routine owned by a plain helper object, then starts TestMethod into the
 * shared routine field. Most public methods act on that single field, many stopping its current
 * routine before storing a new one. SetTRoutineEvents attaches empty stop, completion and
 * exception handlers. TestMethod steps through many yield forms, counts testValue up to 250 and
 * then waits on nested routines, timing phases and a tween.
 */
using EvviNex.TRoutines;
using System;
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

public class TRoutineTest : MonoBehaviour {
    /// <summary>
    /// Shown read-only in the inspector; TestMethod and its tween write it, so progress can be
    /// watched there.
    /// </summary>
    [SerializeField][ReadOnly]
    float testValue = 0;
    /// <summary>
    /// throwException is set by ThrowException and consumed by ThrowTestMethodException on the next
    /// TestMethod loop pass.
    /// </summary>
    bool isTestDone = false, throwException = false;
    [SerializeField]
    MonoBehaviour testMonoBehaviour;
    bool isTestDoneWaiting = false;
    /// <summary>
    /// Start calls Stop on this before any routine has been stored, so it begins as TRoutine.Null.
    /// </summary>
    TRoutine routine = TRoutine.Null;

    void Start() {
        TRoutine.InitalizeDefaultGlobalSettings(64);
        TRoutineTestNonMonobehaviour.CreateNewObjectAndStartRoutine();
        StartTRoutine();
    }

    void StartTRoutine() {
        routine.Stop();
        routine = TRoutine.Start(TestMethod());
        SetTRoutineEvents();
    }

    /// <summary>
    /// Unlike StartTRoutine, this neither stops the previous routine nor reattaches the event
    /// handlers.
    /// </summary>
    public void LinkTRoutineToGameObjectsState() {
        routine = TRoutine.Start(this, TestMethod());
    }

    public void SetMonoBehaviourActiveExecution() {
        routine.ExecuteWhileEnabled();
        routine.ExecuteWhileDisabled();
    }

    /// <summary>
    /// The second routine's priority is set 100 above the first's; for example, 0 gives 100.
    /// Neither handle is kept, so the other methods cannot reach them.
    /// </summary>
    public void StartTRoutineBasedOnPriority() {
        TRoutine first = TRoutine.Start(this, TestMethodPriority1());
        TRoutine second = TRoutine.Start(this, TestMethodPriority2());
        int priority = first.GetPriority();
        second.SetPriority(priority + 100);
    }

    void StartTRoutineWithInlineSettings() {
        routine.Stop();
        routine = TRoutine.Start(TestMethod())
            .OnComplete(OnTRoutineCompletedSucessfullyEvent)
            .OnException(OnTRoutineExceptionThrownEvent)
            .OnStop(OnTRoutineStoppedEarlyEvent)
            .DelayBy(2f)
            .SetPhase(RoutinePhase.Update);
    }

    public void PauseTestMethod() {
        routine.Pause();
    }

    public void ResumeTRoutine() {
        routine.Resume();
    }

    public void TogglePauseTRoutine() {
        // Toggles by reading the current paused flag and passing its negation.
        routine.Pause(!routine.GetPaused());
    }

    public void StopTRoutine() {
        routine.Stop();
    }

    public void ResetTRoutine() {
        // A fresh TestMethod enumerator is needed because C# iterators cannot be rewound. Events
        // are reattached to the returned handle.
        routine = routine.Restart(TestMethod(), false);
        SetTRoutineEvents();
    }

    public void CombineAndRaceRoutines() {
        routine.Stop();
        // The lambda reads the field when the combine completes, so it stops whatever routine is
        // stored then before starting RaceRoutine.
        routine = TRoutine.Start(CombineRoutine()).OnComplete(() => {
            routine.Stop();
            routine = TRoutine.Start(RaceRoutine());
        });
    }

    public IEnumerator CombineRoutine() {
        yield return TRoutine.Combine(new IEnumerator[] { CombineRoutine1(), CombineRoutine2() });
    }

    public IEnumerator RaceRoutine() {
        yield return TRoutine.Race(new IEnumerator[] { CombineRoutine1(), CombineRoutine2() });
    }

    public IEnumerator CombineRoutine1() {
        yield return TRoutine.WaitSeconds(1f);
    }

    public IEnumerator CombineRoutine2() {
        yield return TRoutine.WaitSeconds(2.25f);
    }

    public void SequenceTRoutine() {
        // Runs TestMethodSequence1, waits 5 seconds, then runs TestMethodSequence2 and
        // TestMethodSequence3 in that order.
        Sequence sequence = Sequence.Create(TestMethodSequence1()).Wait(5f).Then(TestMethodSequence2()).Then(TestMethodSequence3());
        routine.Stop();
        routine = TRoutine.Start((IEnumerator)sequence);
    }

    public void TweenTRoutine() {
        // This local shadows the field, so the tween writes only the local and the inspector value
        // stays unchanged.
        float testValue = 0f;
        Tween tween = Tween.Value(0f, 100f, (f) => testValue = f, Mathf.Lerp, 2f);
        tween.Once();
        tween.Loop();
        tween.Loop(2);
        tween.Yoyo(false);
        tween.YoyoLoop(false);
        tween.YoyoLoop(2, false);
        tween.Ease(Curve.EaseIn);
        tween.Ease(AnimationCurve.Linear(0f, 0f, 1f, 1f));
        tween.Wave(Wave.Function.Sine, 2f);
        tween.Wave(new Wave(Wave.Function.Sine, 2f));
        tween.Duration(2f);
        tween.DelayBy(2f);
        tween.StartsAt(2f);
        routine.Stop();
        // On completion, ResetTRoutine restarts TestMethod in the field.
        routine = TRoutine.Start((IEnumerator)tween).OnComplete(ResetTRoutine);
    }

    public void ToggleGameObjectActive() {
        gameObject.SetActive(!gameObject.activeInHierarchy);
    }

    public void ThrowException() {
        throwException = true;
    }

    void SetupSettingsForTRoutine() {
        SetMonoBehaviourActiveExecution();
        SetTimeScaleForTRoutine();
        SetDelayForTRoutine();
        SetUpdateForTRoutine();
        SetTRoutineEvents();
    }

    public void ChangeTRoutineGlobalSettings() {
        TRoutine.Settings.HandleExceptions = false;
        TRoutine.Settings.DebugMode = false;
        TRoutine.Settings.DefaultPhase = RoutinePhase.Update;
        TRoutine.Settings.ProfilingEnabled = false;
        TRoutine.Settings.Paused = true;
        TRoutine.Settings.SetCapacity(64);
    }

    public void SetDelayForTRoutine() {
        routine.DelayBy(2f);
    }

    /// <summary>
    /// Sets the ThinkUpdate phase on the current routine, then overwrites the field with a routine
    /// that calls CustomThinkUpdateWithTimeScale 5 times per second. The earlier routine is not
    /// stopped, and the field no longer refers to it.
    /// </summary>
    public void SetUpdateForTRoutine() {
        TRoutine.Settings.ThinkUpdateInterval = 5f;
        routine.SetPhase(RoutinePhase.ThinkUpdate);
        float timesPerSecond = 5f;
        IEnumerator thinkUpdate = TRoutine.PerSecond(CustomThinkUpdateWithTimeScale, timesPerSecond);
        routine = TRoutine.Start(thinkUpdate);
    }

    void CustomThinkUpdateWithTimeScale() {
    }

    /// <summary>
    /// The doubled value is overwritten, so the final scale is always 0.5. For example, 1 becomes 2
    /// and then 0.5.
    /// </summary>
    public void SetTimeScaleForTRoutine() {
        float timeScale = routine.GetTimeScale();
        timeScale *= 2f;
        routine.SetTimeScale(timeScale);
        timeScale = 0.5f;
        routine.SetTimeScale(timeScale);
    }

    public void SetTRoutineEvents() {
        routine.OnStop(OnTRoutineStoppedEarlyEvent);
        routine.OnComplete(OnTRoutineCompletedSucessfullyEvent);
        routine.OnException(OnTRoutineExceptionThrownEvent);
    }

    void OnTRoutineStoppedEarlyEvent() {
    }

    void OnTRoutineCompletedSucessfullyEvent() {
    }

    void OnTRoutineExceptionThrownEvent(Exception exception) {
    }

    /// <summary>
    /// After 5 seconds the sequence stops newReplaceRoutine. ResetTRoutine then restarts whatever
    /// the field holds at that moment, which is the sequence's own routine stored below.
    /// </summary>
    public void ReplaceTestMethod() {
        routine.Replace(TestMethodReplace());
        TRoutine newReplaceRoutine = TRoutine.Null;
        newReplaceRoutine.Replace(routine);
        Sequence sequence = Sequence.Create().Wait(5f).Then(() => {
            newReplaceRoutine.Stop();
        }).Then(() => {
            ResetTRoutine();
        });
        routine = TRoutine.Start((IEnumerator)sequence);
    }

    public bool IsTestDoneWaiting {
        get { return isTestDoneWaiting; }
    }

    /// <summary>
    /// The wait ends once isTestDoneWaiting turns true, which TestMethod does near its end; the
    /// action run afterwards is empty.
    /// </summary>
    public void WaitThenExecuteTestMethod() {
        isTestDoneWaiting = false;
        TRoutine.WaitThenExecute(() => IsTestDoneWaiting, () => { });
    }

	IEnumerator TestMethod()
	{
		testValue = 0;
		isTestDone = false;
		isTestDoneWaiting = false;
		yield return 1;
		yield return 1.0f;
		yield return TRoutine.WaitFrames(2);
		WaitThenExecuteTestMethod();
		// Each pass adds 1 and waits 0.25 seconds, so reaching 250 takes 250 passes, about 62.5
		// seconds.
		while (!isTestDone)
		{
			testValue++;
			if (testValue >= 250)
			{
				isTestDone = true;
			}
			yield return TRoutine.WaitSeconds(0.25f);
			// Runs after each wait, so a requested exception surfaces from the iterator on the
			// pass after ThrowException is called.
			ThrowTestMethodException();
		}
		// This local shadows the field; yielding it waits on the nested 10-second routine.
		var routine = TRoutine.Start(WaitTestMethod());
		yield return routine;
		yield return TRoutine.WaitRealSeconds(1);
		yield return TRoutine.WaitForLateUpdate();
		yield return TRoutine.WaitForUpdate();
		yield return TRoutine.WaitForFixedUpdate();
		yield return TRoutine.WaitForEndOfFrame();
		isTestDoneWaiting = true;
		testValue = 0f;
		// The tween writes the field from 0 to 100 over 2 seconds, and the wait below releases at
		// 99.
		TRoutine.Start(Tween.Value(0f, 100f, (f) => testValue = f, Mathf.Lerp, 2f));
		yield return TRoutine.WaitCondition(() => testValue >= 99f);
		// Leaving the using block after one yield disposes the nested routine handle.
		using (TRoutine.Start(this, TestMethodLocal()))
		{
			yield return null;
		}
	}
    
	IEnumerator WaitTestMethod()
    {
        yield return TRoutine.WaitSeconds(10);
    }

    IEnumerator TestMethodLocal()
    {
        yield return null;
    }

    IEnumerator TestMethodReplace()
    {
        yield return TRoutine.WaitSeconds(10);
    }

    IEnumerator TestMethodSequence1()
    {
        yield return TRoutine.WaitSeconds(1);
    }

    IEnumerator TestMethodSequence2()
    {
        yield return TRoutine.WaitSeconds(2);
    }

    IEnumerator TestMethodSequence3()
    {
        yield return TRoutine.WaitSeconds(3);
    }

    IEnumerator TestMethodPriority1()
    {
        yield return TRoutine.WaitSeconds(1);
    }

    IEnumerator TestMethodPriority2()
    {
        yield return TRoutine.WaitSeconds(3);
    }

    void ThrowTestMethodException()
    {
        if (throwException)
        {
            throwException = false;
            // The flag is cleared before throwing, so each ThrowException call yields one
            // exception.
            throw new Exception("Exception Test!!!");
        }
    }

    public class TRoutineTestNonMonobehaviour {
        TRoutine routine = TRoutine.Null;
        public TRoutineTestNonMonobehaviour(IEnumerator ienumerator){
            routine = TRoutine.Start(ienumerator);
        }

        public static IEnumerator TestMethod(){
            yield return TRoutine.WaitSeconds(10);
        }

        /// <summary>
        /// The created object is discarded, so no handle to its routine is kept outside it.
        /// </summary>
        public static void CreateNewObjectAndStartRoutine(){
            new TRoutineTestNonMonobehaviour(TestMethod());
        }
    }
}
