/*
 * Byte codes for request verbs: POST is 0, followed by GET at 1, DELETE at 2 and PURGE at 3.
 */
namespace u
{
    public enum RequestType : byte { POST = 0, GET, DELETE, PURGE }
}
