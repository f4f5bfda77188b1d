/*
 * Covers the TRoutine coroutine library on the engine host's frame loop: start, stop, pause and
 * resume, zero-length waits, frame and condition waits, Combine and Race, tweens inside a
 * Sequence, restart helpers, a priority queue, and stopping when a host is destroyed or a routine
 * throws. Count is the shared worker: it yields a float wait and then logs its tag, so the order
 * of the log shows which routines finished and when.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using UnityEngine;
using Xunit;

namespace Tests.EvviNexLib
{
    public class E2_Tests : EngineTest
    {
        static IEnumerator Count(List<string> log, string tag, float wait)
        {
            // A yielded float is a wait in seconds, as the timings in the tests show.
            yield return wait;
            log.Add(tag);
        }

        [Fact]
        public void E2_TRoutinesRunOnTheFrameLoop()
        {
            var log = new List<string>();
            bool done = false, stopped = false;
            var a = TRoutine.Start(Count(log, "a", 0.5f)).OnComplete(() => done = true);
            var b = TRoutine.Start(Count(log, "b", 0.2f)).OnStop(() => stopped = true);
            b.Stop();
            var p = TRoutine.Start(Count(log, "p", 0.1f)).Pause();
            // After 0.3 s, a (0.5 s) is still waiting, b was stopped and p is paused, so nothing
            // has logged.
            EngineHost.RunFor(0.3f);
            Assert.Empty(log);
            Assert.True(p.GetPaused() && stopped && !b.Exists());
            p.Resume();
            EngineHost.RunFor(0.3f);
            // p resumes with its 0.1 s wait, and a finishes around 0.5 s, so p logs first.
            Assert.Equal(new[] { "p", "a" }, log);
            Assert.True(done && !a.Exists());

            // a wait of no time still gives up the frame: PerSecond(0) acts once a frame until stopped, a yielded 0 resumes next frame
            log.Clear();
            int calls = 0;
            // The variable is declared first so the lambda can stop its own routine on the third
            // call.
            TRoutine per = default;
            per = TRoutine.Start(TRoutine.PerSecond(() => { if (++calls == 3) per.Stop(); }, 0f));
            TRoutine.Start(Count(log, "zero", 0f));
            EngineHost.Step(1);
            // After one frame PerSecond(0) has run once, while the zero wait has not resumed yet.
            Assert.True(calls == 1 && log.Count == 0);
            EngineHost.Step(3);
            Assert.True(calls == 3 && !per.Exists());
            Assert.Equal(new[] { "zero" }, log);

            // frames, condition, combine and race
            log.Clear();
            bool go = false;
            TRoutine.Start(Seq(TRoutine.WaitFrames(3), () => log.Add("frames")));
            TRoutine.WaitThenExecute(() => go, () => log.Add("cond"));
            TRoutine.Start(Seq(TRoutine.Combine(TRoutine.WaitSeconds(0.1f), TRoutine.WaitSeconds(0.4f)), () => log.Add("combine")));
            TRoutine.Start(Seq(TRoutine.Race(TRoutine.WaitSeconds(0.1f), TRoutine.WaitSeconds(0.4f)), () => log.Add("race")));
            EngineHost.Step(5);
            Assert.Equal(new[] { "frames" }, log);
            go = true;
            EngineHost.RunFor(0.5f);
            // Race ends with its 0.1 s wait and Combine with its 0.4 s one, so race logs before
            // combine.
            Assert.Equal(new[] { "frames", "cond", "race", "combine" }, log);

            // sequence with a yoyo tween: value goes up to 10 and back to 0, then OnComplete
            float v = -1f, peak = 0f; bool tweened = false;
            var tween = Tween.Value(0f, 10f, x => { v = x; peak = Mathf.Max(peak, x); }, Mathf.Lerp, 0.5f).Yoyo().Ease(Curve.SmoothStep).OnComplete(() => tweened = true);
            TRoutine.Start(Sequence.Create(tween).Wait(0.2f).Then(() => log.Add("seq")));
            // At 0.55 s the yoyo has just turned back down from its peak of 10, so v is still
            // above 9 and the tween is not complete.
            EngineHost.RunFor(0.55f);
            Assert.True(peak > 9.9f && v > 9f && !tweened);
            EngineHost.RunFor(0.5f);
            // The tween is complete, but the sequence still owes its 0.2 s wait.
            Assert.True(tweened && v == 0f && log[^1] != "seq");
            EngineHost.RunFor(0.25f);
            Assert.Equal("seq", log[^1]);

            // TRoutineEx: restart replaces, RunOnce keeps a live routine
            var r = TRoutine.Start(TRoutine.WaitSeconds(5f));
            var r2 = r.Restart(TRoutine.WaitSeconds(5f));
            Assert.False(r.Exists());
            // RunOnce hands back the live routine and does not start the one-second wait.
            Assert.Equal(r2, r2.RunOnce(TRoutine.WaitSeconds(1f)));
            Assert.True(r2.TogglePaused().IsPaused());
        }

        /// <summary>
        /// The inner enumerator is yielded so the runner waits for it to finish before calling the
        /// action.
        /// </summary>
        static IEnumerator Seq(IEnumerator wait, Action then) { yield return wait; then(); }

        [Fact]
        public void E2_QueueRunsByPriorityAndHostStopsRoutines()
        {
            var log = new List<string>();
            var q = TRoutineManager.FadeTextQueue;
            var low = q.Enqueue(Count(log, "low", 0.1f), 1);
            var high = q.Enqueue(Count(log, "high", 0.1f), 5);
            EngineHost.RunFor(0.5f);
            // The priority-5 routine runs first although it was queued second; the two run one
            // after the other.
            Assert.Equal(new[] { "high", "low" }, log);
            Assert.True(low.IsDone() && high.IsDone());
            q.Enqueue(Count(log, "x", 5f), 1);
            var cleared = q.Enqueue(Count(log, "y", 0.1f), 1);
            q.Clear();
            // Clear fails pending entries with FailureType User.
            Assert.Equal(Future.FailureType.User, cleared.FailureType);
            EngineHost.RunFor(0.3f);
            // Nothing new is logged: the cleared y never ran, and x's 5 s wait cannot end in 0.3
            // s.
            Assert.Equal(2, log.Count);

            // host destroyed -> its routine stops; exception -> OnException and the routine ends
            var host = Add<TRoutineTest>();
            EngineHost.RunFor(3f); // Start() of the harness runs its test routine: waits, then counts every 0.25 s
            Assert.InRange(Get<float>(host, "testValue"), 2f, 5f);
            // This routine is bound to the host and must end when the host is destroyed.
            var hosted = TRoutine.Start(host, TRoutine.WaitSeconds(10f));
            Exception seen = null;
            TRoutine.Start(Throw()).OnException(e => seen = e);
            UnityEngine.Object.Destroy(host.gameObject);
            EngineHost.Step(2);
            Assert.False(hosted.Exists());
            Assert.Equal("boom", seen?.Message);
        }

        /// <summary>
        /// The routine yields once, so the exception is thrown on a later frame, inside the runner.
        /// </summary>
        static IEnumerator Throw() { yield return null; throw new InvalidOperationException("boom"); }
    }
}
