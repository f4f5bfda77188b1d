/*
 * Signs the local player in to Game Center and keeps the resulting identity signature in the
 * static AuthenticationData struct. Each entry point first calls StartAuthentication. If the
 * player is already signed in, signature generation starts at once; otherwise
 * Social.localUser.Authenticate runs first, and its result either starts generation or records a
 * failure. The native success and failure callbacks write their outcome into the same struct,
 * which callers read through AuthState and IsInitialized.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Unity.Mathematics;
using AOT;
using EvviNex;

public class GameCenterAuth
{
	/// <summary>
	/// A mutable static field, so each method call on it changes the stored struct in place.
	/// </summary>
	public static GameCenterSignatureData AuthenticationData;
	/// <summary>
	/// MonoPInvokeCallback lets native code call this static method in AOT builds; the delegate
	/// types must match GameCenterSignature's.
	/// </summary>
	[MonoPInvokeCallback(typeof(GameCenterSignature.OnSucceeded))]
	static void OnSucceeded(
		string PublicKeyUrl, ulong timestamp,
		string signature, string salt,
		string playerID, string alias, string bundleID)
	{
		AuthenticationData.OnSucceeded(PublicKeyUrl, timestamp, signature, salt, playerID, alias, bundleID);
		
		Debug.Log(
			"Succeeded authorization to GameCenter: \n"
			+ "PublicKeyUrl=" + PublicKeyUrl + "\n"
			+ "timestamp=" + timestamp + "\n"
			+ "signature=" + signature + "\n"
			+ "salt=" + salt + "\n"
			+ "playerID=" + playerID + "\n"
			+ "alias=" + alias + "\n"
			+ "bundleID=" + bundleID
		);
	}

	[MonoPInvokeCallback(typeof(GameCenterSignature.OnFailed))]
	static void OnFailed(string reason)
	{
		AuthenticationData.OnFailed(reason);
		Debug.LogError("Failed to authenticate with GameCenter:" + reason);
	}

	static void OnLocalAuthenticateResult(bool success)
	{
		if (success)
		{
			Debug.Log("Local Game Center Authentification succeeded!");
			GameCenterSignature.Generate(
				new GameCenterSignature.OnSucceeded(OnSucceeded),
				new GameCenterSignature.OnFailed(OnFailed)
			);
		}
		else
		{
			Debug.Log("Local Game Center Authentification failed.");
			// A declined or failed local sign-in is recorded with a fixed reason and no signature
			// request.
			AuthenticationData.OnFailed("User canceled");
		}
	}	
	public static void Authenticate()
	{
		AuthenticationData.StartAuthentication();
		
		if(Social.localUser.authenticated == true)
		{
			GameCenterSignature.Generate(
				new GameCenterSignature.OnSucceeded(OnSucceeded),
				new GameCenterSignature.OnFailed(OnFailed)
			);		
		}
		else
		{
			Social.localUser.Authenticate(OnLocalAuthenticateResult);
		}
	}

	//if already authenticated in game center, sign the user up with game center on startup
	public static bool AuthenticateIfLoggedInAlreadyOnStartup()
	{
		// This never shows a sign-in prompt; when it returns false, the state has only been reset
		// to None.
		AuthenticationData.StartAuthentication();

		if(Social.localUser.authenticated == true)
		{
			GameCenterSignature.Generate(
				new GameCenterSignature.OnSucceeded(OnSucceeded),
				new GameCenterSignature.OnFailed(OnFailed)
			);		
			
			return true;
		}

		return false;
	}
}

public struct GameCenterSignatureData
{
	public string publicKeyUrl;
	public ulong timestamp;
	public string signature;
	public string salt;
	public string playerID;
	public string alias;
	public string bundleID;
	public string failureReason;

	public GameCenterAuthState AuthState;
	/// <summary>
	/// False only while both publicKeyUrl and failureReason count as empty under
	/// CollectionEx.IsNullOrEmpty, so a failure reason alone makes it true.
	/// </summary>
	public bool IsInitialized => 
		!(
			(EvviNex.CollectionEx.IsNullOrEmpty(publicKeyUrl))
			&& (EvviNex.CollectionEx.IsNullOrEmpty(failureReason))
		);
	
	public enum GameCenterAuthState 
	{
		None,
		Succeeded,
		Failed,
		AlreadyAuthenticated,
		// Names LoginManager uses for the same states.
		NoData = None,
		IdentifierRetrieved = Succeeded,
		FailedAuthentication = Failed,
	};
	
	public void OnFailed(string failureReason)
	{
		publicKeyUrl = "";
		timestamp = 0;
		signature = "";
		salt = "";
		playerID = "";
		alias = "";
		bundleID = "";

		this.failureReason = failureReason;
		AuthState = GameCenterAuthState.Failed;
		Debug.Log("GameCenterSignatureData OnFailed: " + failureReason );
	}
	
	public void OnSucceeded(string PublicKeyUrl, ulong timestamp,
		string signature, string salt,
		string playerID, string alias, string bundleID)
	{
		this.publicKeyUrl = PublicKeyUrl; 
		this.timestamp = timestamp;
		this.signature = signature;
		this.salt = salt;
		this.playerID = playerID;
		this.alias = alias;
		this.bundleID = bundleID;
		
		// The non-empty text keeps IsInitialized true even if the key URL came back empty.
		this.failureReason = "No Failure. Success.";
		AuthState = GameCenterAuthState.Succeeded;
		Debug.Log("GameCenterSignatureData OnSucceeded.");
	}
	
	public void StartAuthentication()
	{
		// Only the reason and state are reset; fields from an earlier success stay, so
		// IsInitialized can remain true.
		failureReason = "";
		AuthState =GameCenterAuthState.None;
		Debug.Log("GameCenterSignatureData StartAuthentication.");
	}
}
