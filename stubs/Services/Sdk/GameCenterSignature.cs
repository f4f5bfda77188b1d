// Stand-in for the native GameCenterSignature plug-in (Game Center identity verification): it signs only for an
// authenticated local player (the engine's Social stand-in never signs one in), and never with a real key.
using System;
using ServicesSdk;
using UnityEngine;

public static class GameCenterSignature
{
    public delegate void OnSucceeded(string PublicKeyUrl, ulong timestamp, string signature, string salt, string playerID, string alias, string bundleID);
    public delegate void OnFailed(string reason);

    // Test hook: the verification data Game Center returns for a signed-in player (null: the request fails).
    public static (string publicKeyUrl, string signature, string salt)? TestVerification;

    public static void Generate(OnSucceeded onSucceeded, OnFailed onFailed)
    {
        SdkLoop.Later(() =>
        {
            var user = Social.localUser;
            if (!user.authenticated) { onFailed?.Invoke("The requested operation could not be completed because local player has not been authenticated."); return; }
            if (TestVerification is not { } v) { onFailed?.Invoke("Identity verification is not available."); return; }
            onSucceeded?.Invoke(v.publicKeyUrl, (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), v.signature, v.salt, user.id, user.userName, Application.identifier);
        });
    }
}
