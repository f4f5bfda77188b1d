/*
 * Lazily creates one shared TRoutineQueue with default settings on first read of FadeTextQueue and
 * returns it afterwards.
 */
namespace EvviNex.TRoutines
{
	public static class TRoutineManager
	{
		static TRoutineQueue fadeTextRoutineQueue;
		public static TRoutineQueue FadeTextQueue
		{
			get
			{
                if (fadeTextRoutineQueue == null)
				    fadeTextRoutineQueue = new TRoutineQueue();

				return fadeTextRoutineQueue;
			}
		}
	}
}
