// Stand-in for the Google Sign-In plug-in: the result handle of a sign-in call, read once Pending is false.
namespace Google
{
    public class Future<T>
    {
        readonly FutureAPIImpl<T> apiImpl;
        internal Future(FutureAPIImpl<T> impl) { apiImpl = impl; }
        public bool Pending => apiImpl.Pending;
        public GoogleSignInStatusCode Status => apiImpl.Status;
        public T Result => apiImpl.Result;
    }
}
