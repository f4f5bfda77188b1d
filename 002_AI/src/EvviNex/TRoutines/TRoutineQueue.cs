/*
 * Runs enumerator routines by priority: each Enqueue overload fills in the queue's default host or
 * phase where the caller omits them, and stores an entry with a fresh Future. A single processing
 * routine, started on demand, dequeues entries in turn, starts each one and yields its handle
 * before taking the next. Each future is completed with the running TRoutine handle when its entry
 * starts, or failed if Clear empties the queue first.
 */
using System;
using System.Collections;
using EvviNex.DataTypes;
using UnityEngine;

namespace EvviNex.TRoutines
{
	public sealed class TRoutineQueue
	{
		/// <summary>
		/// Entries waiting to start, ordered by the priority given to Enqueue.
		/// </summary>
		SimplePriorityQueue<Entry> m_Entries;
		/// <summary>
		/// Host and phase for the processing routine itself, and the defaults for entries whose
		/// Enqueue overload leaves them out.
		/// </summary>
		MonoBehaviour m_Host;
		/// <summary>
		/// Handle of the processing routine; EnqueueImpl tests it to decide whether a new one must
		/// be started.
		/// </summary>
		TRoutine m_Process;
		RoutinePhase m_ProcessPhase;

		struct Entry
		{
			public MonoBehaviour Host;
			public IEnumerator Routine;
			public RoutinePhase Phase;
			public Future<TRoutine> Future;
		}

		public TRoutineQueue(MonoBehaviour inHost = null, RoutinePhase inProcessPhase = RoutinePhase.Update, int inInitialCapacity = 8)
		{
			m_Entries = new SimplePriorityQueue<Entry>();
			m_Host = inHost;
			m_ProcessPhase = inProcessPhase;
		}

		public Future<TRoutine> Enqueue(IEnumerator inEnumerator, int priority)
		{
			return EnqueueImpl(m_Host, inEnumerator, priority, m_ProcessPhase);
		}

		public Future<TRoutine> Enqueue(IEnumerator inEnumerator, int priority, RoutinePhase inPhase)
		{
			return EnqueueImpl(m_Host, inEnumerator, priority, inPhase);
		}

		public Future<TRoutine> Enqueue(MonoBehaviour inHost, IEnumerator inEnumerator, int priority)
		{
			return EnqueueImpl(inHost, inEnumerator, priority, m_ProcessPhase);
		}

		public Future<TRoutine> Enqueue(MonoBehaviour inHost, IEnumerator inEnumerator, int priority, RoutinePhase inPhase)
		{
			return EnqueueImpl(inHost, inEnumerator, priority, inPhase);
		}

		/// <summary>
		/// Stops the processor, then drains every pending entry: its routine is disposed without
		/// having run, and its future is failed with FailureType.User unless it is already done.
		/// </summary>
		public void Clear() {
			m_Process.Stop();
			
			while(m_Entries.Count > 0) {
				var entry = m_Entries.Dequeue();
				
				if(entry.Routine != null) {
					((IDisposable)entry.Routine).Dispose();
				}
				
				if(!entry.Future.IsDone()) {
					entry.Future.Fail(Future.FailureType.User, "The queue was cleared");
				}
			}
		}

		Future<TRoutine> EnqueueImpl(MonoBehaviour inHost, IEnumerator inRoutine, int priority, RoutinePhase inPhase)
		{
			var future = Future.Create<TRoutine>();
			m_Entries.Enqueue(new Entry()
			{
				Host = inHost,
				Routine = inRoutine,
				Phase = inPhase,
				Future = future
			}, priority);

			// Only starts a processor when m_Process converts to false, so enqueuing while one is
			// active just adds to the queue it is draining.
			if(!m_Process) {
				m_Process = TRoutine.Start(m_Host, Process()).SetPhase(m_ProcessPhase);
			}

			return future;
		}

		IEnumerator Process()
		{
			while(m_Entries.Count > 0)
			{
				var entry = m_Entries.Dequeue();
				// Entries whose future has already finished or failed are dropped here, and their
				// routines are never started.
				if (entry.Future.IsInProgress())
				{
					using (var runningRoutine = TRoutine.Start(entry.Host, entry.Routine).SetPhase(entry.Phase))
					{
						// The future is completed before yielding so the caller gets the handle
						// while the routine runs; the using block disposes the handle once the
						// yield resumes.
						entry.Future.Complete(runningRoutine);
						yield return runningRoutine;
					}
				}
			}
		}
	}
}
