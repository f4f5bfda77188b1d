/*
 * Contract for an operation that reports a pending flag, a sign-in status code and a typed result.
 */
namespace Google
{
    internal interface FutureAPIImpl<T>
    {
        bool Pending {get;}
        GoogleSignInStatusCode Status {get;}
        T Result {get;}
    }
}
