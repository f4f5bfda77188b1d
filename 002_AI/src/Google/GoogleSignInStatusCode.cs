namespace Google
{
    public enum GoogleSignInStatusCode
    {
        /// <summary>
        /// Negative, so a check for Status &lt;= Success treats a cached result as success too.
        /// </summary>
        SuccessCached = -1,
        Success = 0,
        ApiNotConnected = 1,
        Canceled = 2,
        Interrupted = 3,
        InvalidAccount = 4,
        Timeout = 5,
        DeveloperError = 6,
        // An internal error occurred. For example, this result code is possible if
        // savedInstanceState is missing when launching a UI.
        InternalError = 7,
        NetworkError = 8,
        Error = 9,
        /// <summary>
        /// This code is separate from Canceled (2). Code that handles cancellation must check both
        /// values.
        /// </summary>
        Cancelled = 12501
    }
}
