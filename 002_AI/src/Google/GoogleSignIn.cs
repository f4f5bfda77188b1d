// Stand-in for the Google Sign-In plug-in: no Google account on this machine, so sign-in fails (canceled) unless a test sets a user.
namespace Google
{
    public class GoogleSignInUser
    {
        public string AuthCode, Email, IdToken, DisplayName, UserId;
    }

    public class GoogleSignIn
    {
        static GoogleSignIn defaultInstance;
        public static GoogleSignIn DefaultInstance => defaultInstance ?? (defaultInstance = new GoogleSignIn());

        // Test hooks: the Google account on the device (null: none) and whether this app is signed in with it.
        public static GoogleSignInUser DeviceAccount;
        public static bool SignedIn;

        internal ISignInImpl impl = new SignInImpl();

        public void SignOut() => impl.SignOut();
        public void Disconnect() => impl.Disconnect();

        sealed class Done : FutureAPIImpl<GoogleSignInUser>
        {
            public bool Pending => false;
            public GoogleSignInStatusCode Status { get; set; }
            public GoogleSignInUser Result { get; set; }
        }

        sealed class SignInImpl : ISignInImpl
        {
            static Future<GoogleSignInUser> Answer(bool ok, GoogleSignInStatusCode failure)
                => new Future<GoogleSignInUser>(ok
                    ? new Done { Status = GoogleSignInStatusCode.Success, Result = DeviceAccount }
                    : new Done { Status = failure });
            public Future<GoogleSignInUser> SignIn() => Answer(SignedIn = DeviceAccount != null, GoogleSignInStatusCode.Canceled);
            public Future<GoogleSignInUser> SignInSilently() => Answer(SignedIn && DeviceAccount != null, GoogleSignInStatusCode.InvalidAccount);
            public void EnableDebugLogging(bool flag) { }
            public void SignOut() => SignedIn = false;
            public void Disconnect() => SignedIn = false;
        }
    }
}
