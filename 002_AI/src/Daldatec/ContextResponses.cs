/*
 * Short codes for context replies; Default is 0, and the rest use HTTP status numbers.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum ContextResponses : short
    {
      Default = 0,
      Success = 200,
      BadRequest = 400,
      NotAllowed = 404,
      ServerError = 500,
    };

}
