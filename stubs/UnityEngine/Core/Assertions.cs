// Stand-in for the Unity engine: UnityEngine.Assertions (failed checks are logged as assertions).
namespace UnityEngine.Assertions
{
    public class AssertionException : System.Exception { public AssertionException(string message, string userMessage) : base(message + " " + userMessage) { } }

    /// <summary>
    /// Checks always run here, whereas Unity's Assert methods are compiled out unless
    /// UNITY_ASSERTIONS is defined.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = false;
        static void Fail(string m, string user)
        {
            if (raiseExceptions) throw new AssertionException(m, user);
            Debug.LogAssertion(m + (user != null ? " " + user : ""));
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
    }
}
