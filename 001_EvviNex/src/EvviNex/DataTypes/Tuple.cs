/*
 * Two-field holder whose fields callers read and overwrite directly; marked serializable.
 */
namespace EvviNex.DataTypes
{
    /// <summary>A mutable pair.</summary>
    [System.Serializable]
    public class Tuple<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public Tuple(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
