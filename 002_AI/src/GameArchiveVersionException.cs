/*
 * Exception whose message is a fixed key followed by the given version number.
 */
using System;

class GameArchiveVersionException : Exception {
    public GameArchiveVersionException(int version) : base("BadGameArchiveVersion_" + version) { }
}
