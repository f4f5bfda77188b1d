/*
 * Contract for platform sign-in: interactive and silent sign-in return futures of the user, plus
 * sign-out and disconnect.
 */
namespace Google
{
    interface ISignInImpl
    {
        Future<GoogleSignInUser> SignIn();
        Future<GoogleSignInUser> SignInSilently();
        void EnableDebugLogging(bool flag);
        void SignOut();
        void Disconnect();
    }
}
