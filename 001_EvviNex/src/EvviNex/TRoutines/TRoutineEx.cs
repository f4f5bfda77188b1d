using System;
using System.Collections;
using UnityEngine;

namespace EvviNex.TRoutines {
    /// <summary>
    /// Extension shortcuts for TRoutine. The methods that start work return a new handle, and the
    /// caller must store it because the handle passed in is not replaced.
    /// </summary>
    public static class TRoutineEx {
        #region Methods
        /// <summary>
        /// Combines & Starts the passed in coroutines.
        /// </summary>
        public static TRoutine CombineAndStart(this TRoutine routine, params IEnumerator[] coroutines) => TRoutine.Start(TRoutine.Combine(coroutines), true);

        /// <summary>
        /// Combines & Starts the passed in coroutines.<para/>
        /// The Passed in Monobehaviour is the object it runs in.
        /// </summary>
        public static TRoutine CombineAndStart(this TRoutine routine, MonoBehaviour inHost, params IEnumerator[] coroutines) => TRoutine.Start(inHost, TRoutine.Combine(coroutines), true);

        /// <summary>
        /// Pauses if Paused is true, else calls Resume
        /// </summary>
        /// <param name="isPaused">If true, the TRoutine will Pause, else it will Resume</param>
        public static TRoutine Pause(this TRoutine routine, bool isPaused) => isPaused ? routine.Pause() : routine.Resume();

        /// <summary>
        /// Toggles the Pause state of the TRoutine
        /// </summary>
        public static TRoutine TogglePaused(this TRoutine routine) => routine.Pause(!routine.GetPaused());

        /// <summary>
        /// Returns back if the Coroutine has been Paused
        /// </summary>
        public static bool IsPaused(this TRoutine routine) => routine.GetPaused();

        /// <summary>
        /// Will Stop a TRoutine if it is playing.<para/>
        /// Is NOT included in Stop by default.
        /// </summary>
        public static void StopIfPlaying(this TRoutine routine) {
            // Does nothing when the routine is not playing, so it can be called on any handle.
            if (routine.IsPlaying) {
                routine.Stop();
                routine = TRoutine.Null;
            }
        }

        /// <summary>
        /// Will Stop and Start a coroutine.
        /// </summary>
        public static TRoutine Restart(this TRoutine routine, IEnumerator coroutine, bool executeInline = false) {
            // Stops the old routine first so it does not keep running next to its replacement.
            routine.Stop();
            // executeInline defaults to false here, but RunOnce passes true.
            return TRoutine.Start(coroutine, executeInline);
        }

        /// <summary>
        /// Will Stop and Start a coroutine.<para/>
        /// The Passed in Monobehaviour is the object it runs in.
        /// </summary>
        public static TRoutine Restart(this TRoutine routine, MonoBehaviour inHost, IEnumerator coroutine) {
            // Stops the old routine before the new one starts on the given host.
            routine.Stop();
            // This overload always starts inline, unlike the other Restart whose default is false.
            return TRoutine.Start(inHost, coroutine, true);
        }

        /// <summary>
        /// Will check if the TRoutine exists, and start executing it.<para/>
        /// Useful for checking if a Coroutine is already playing.
        /// </summary>
        public static TRoutine RunOnce(this TRoutine routine, IEnumerator coroutine) => !routine.Exists() ? routine.Restart(coroutine, true) : routine;

        /// <summary>
        /// Will check if the TRoutine exists, and start executing it.<para/>
        /// Useful for checking if a Coroutine is already playing.<para/>
        /// The Passed in Monobehaviour is the object it runs in.
        /// </summary>
        public static TRoutine RunOnce(this TRoutine routine, MonoBehaviour inHost, IEnumerator coroutine) => !routine.Exists() ? routine.Restart(inHost, coroutine) : routine;

        /// <summary>
        /// Will perform the given condition check, then start the passed in moethod.
        /// </summary>
        public static TRoutine WaitThenExecute(this TRoutine routine, Func<bool> waitCondition, Action methodToExecute) => routine.Restart(TRoutine.WaitCondition(waitCondition)).OnComplete(methodToExecute);
        #endregion Methods
    }
}
