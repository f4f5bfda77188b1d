/*
 * Marks entering a context as 0 and exiting it as 1, stored as a signed byte.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum ContextStates : sbyte
    {
      Enter = 0,
      Exit = 1,
    };

}
