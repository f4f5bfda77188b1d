using System;
using System.Collections;
using System.Collections.Generic;
using EvviNex;
using TMPro;
using UI.Generic.ScrollRects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

class SelfieEditor : SingleWindow<SelfieEditor>
{
    [Serializable]
    class Components
    {
        [SerializeField] internal Button messenger;
        [SerializeField] internal Button facebook;
        [SerializeField] internal Button twitter;
        [SerializeField] internal Button instagram;
        [SerializeField] internal Button snapchat;
        [SerializeField] internal Button discord;
        
        [SerializeField] internal GameObject pictureSavedContainer;
        [SerializeField] internal GameObject frameSelectionContainer;
        [SerializeField] internal RectTransform productionContainer;
        [SerializeField] internal RectTransform saveOrShareContainer;
        [SerializeField] internal Button shareButton;

        [SerializeField] internal SnappableScrollRect snappableScrollRect;
        [SerializeField] internal Image[] screenShotOutputPreviews;
        [SerializeField] internal Image productionFrameImage;
        [SerializeField] internal Image saveTestPreview;


        [SerializeField] internal TextMeshProUGUI frameNameText;
        [SerializeField] internal GameObject exitContainer;
    }

    [Serializable]
    class Events
    {
        [SerializeField] internal UnityEvent onShowSharePanel;
    }

    [SerializeField] Components _components;
    [SerializeField] Events _events;


    Texture2D _saveImage;

    string selfieFileName = "";
    string storedPath;

    const string _facebookPackageName          = "com.facebook.katana"; // official facebook app
    const string _facebookLitePackageName      = "com.facebook.lite";  // official facebook lite
    const string _facebookMessengerPackageName = "com.facebook.orca"; // official facebook messenger app
    const string _facebookMessengerLitePackageName = "com.facebook.mlite"; // official facebook messenger lite app
    const string _snapchatPackageName          = "com.snapchat.android"; // official snapchat app
    const string _discordPackageName           = "com.discord.android";  // official discord app
    const string _twitterPackageName           = "com.twitter.android";  // official twitter app
    const string _instagramPackageName         = "com.instagram.android"; // official instagram app

    bool hasFacebook;
    bool hasFacebookLite;
    bool hasFacebookMessengerLite;
    bool hasFacebookMessenger;
    bool hasSnapchat;
    bool hasDiscord;
    bool hasTwitter;
    bool hasInstagram;

    // messenger throws errors if we target by apk type (apparently this has something to do with Unity)
    // so pack it up for one button
    string _installedFacebookPackage  = _facebookPackageName;
    string _installedMessengerPackage = _facebookPackageName;
    bool _hasSocialApp = true;

    protected override void Awake()
    {
        base.Awake();

        _components.snappableScrollRect.onSelectionChanged += OnFrameChanged;
    }

    void OnFrameChanged(GameObject gameObject)
    {
        var frame = gameObject.GetComponent<Frame>();

        _components.frameNameText.text = frame.displayName;
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);

        VerifySocialPlatforms();
    }

	public override void OnEscapeBack()
	{
        UE_TryExit();
	}

	internal void PopulateAndShow(Texture2D texture2D)
    {
        Push();
        
        foreach (var output in _components.screenShotOutputPreviews)
        {
            output.sprite = texture2D.ToSprite(new Vector2(0.5f, 0.5f));
        }
    }

    public void UE_Hide()
    {
        Pop();

    }

    public void UE_TryExit()
    {
        _components.exitContainer.SetActive(true);
    }

    public void UE_Exit()
    {
        _components.exitContainer.SetActive(false);
        _components.saveOrShareContainer.gameObject.SetActive(false);

        Pop();
        
        if (SaveLoadManager.isLevelGizmo) { GizmoAssemblyManager.instance.Unpause();}
        SelfieCameraController.instance.TryShowVanitySquareReward();
    }

    public void UE_CancelExit()
    {
        _components.exitContainer.SetActive(false);
    }

    public void UE_ExitSaveShare()
    {
        _components.saveOrShareContainer.gameObject.SetActive(false);
    }

    public void UE_Retake()
    {
        Pop(); // Exit this ui
        SelfieCameraController.instance.Push(); // dance with a new picture
        UGen.GALogEvent("Retake");

    }

    public void UE_Continue()
    {
        Pop(); // Exit this ui
    }

    public void UE_ShowSharePanel()
    {
        if (_hasSocialApp) { _events.onShowSharePanel.Invoke(); }
        else               { Save( showSavedScreen: false, share:true); }
    }

    public void UE_ContinueAfterSave()
    {
        _components.pictureSavedContainer.SetActive(false);
        Pop();
        SelfieCameraController.instance.Push();
    }

    public void UE_ContinueToSaveShare()
    {
        GetProspectSave();
    }

    public void UE_Save()
    {
        Save( true, false );
    }
    
    public void UE_ShowInGallery()
    {
        if ( storedPath != null )
        {
            var path = storedPath;
            Debug.LogError( $"show {path}" );
            OpenAndroidGallery( selfieFileName );
        }
        else
        {
            Debug.LogError( $"invalid call" );
        }
    }

    public void UE_ShareFacebook()
    {
        Save(false, true, _installedFacebookPackage);
    }

    public void UE_ShareMessenger()
    {
        Save(false, true, _installedMessengerPackage);
    }

    public void UE_ShareTwitter()
    {
        Save(false, true, _twitterPackageName);
    }

    public void UE_ShareInstagram()
    {
        Save(false, true, _instagramPackageName);
    }

    public void UE_ShareSnapchat()
    {
        Save(false, true, _snapchatPackageName);
    }

    public void UE_ShareDiscord()
    {
        Save(false, true, _discordPackageName);
    }

    void OpenAndroidGallery(string _fileName)
    {
        AndroidJavaClass intentClass = new AndroidJavaClass( "android.content.Intent" );
        AndroidJavaObject intentObject = new AndroidJavaObject( "android.content.Intent" );

        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_VIEW"));
        AndroidJavaObject uriObject = new AndroidJavaClass( "android.net.Uri" ).CallStatic<AndroidJavaObject>("parse", "content://media/internal/images/media");
        intentObject.Call<AndroidJavaObject>("setDataAndType", uriObject, "image/jpeg");
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>( "currentActivity" ).Call("startActivity", intentObject);
    }

    void OpenIOSGallery(string _fileName)
    {
        NativeGallery.GetImageFromGallery(OnIOSMediaPicked, _fileName, "image/*");
    }

    void OnIOSMediaPicked(string file)
    {
        Debug.LogError("OnIOSMediaPicked:"+file);
    }

    void SetPlatformDependantComponents()
    {
    }

    void GetProspectSave()
    {
        StartCoroutine(WaitAFrameToShoot());    
    }

    IEnumerator WaitAFrameToShoot()
    {
        _components.productionContainer.gameObject.SetActive(true);

        if (_components.snappableScrollRect.FocalRectTransform != null)
        {
            var frame = _components.snappableScrollRect.FocalRectTransform.gameObject.GetComponent<Frame>();
            _components.productionFrameImage.sprite = frame.graphic;
        }

        yield return new WaitForSeconds(0.1f);

        Texture2D texture2D = Util.Graphix.GrabScreenshotSynchronous(Screen.height, Screen.height, false);

        texture2D.Apply();
        _saveImage = texture2D;

        _components.saveTestPreview.sprite = texture2D.ToSprite(new Vector2(0.5f,0.5f));

        _components.productionContainer.gameObject.SetActive(false);
        _components.saveOrShareContainer.gameObject.SetActive(true);

        SetPlatformDependantComponents();
    }

    void Save(bool showSavedScreen, bool share, string target = null)
    {
        YoungUserProtectionManager.instance.SafeGuard(()=> { SaveIfPermitted(showSavedScreen, share, target); } );
    }

    void SaveIfPermitted(bool showSavedScreen, bool share, string target = null)
    {
        EvviNex.TRoutines.TRoutine.Start( NetworkManager.PreparePhotonForExtendedPause( () =>
        {
            Debug.LogError( $"000 ROBIN SELFIE: PersistentPath: {Application.persistentDataPath}" );

            selfieFileName = GenerateFileName();

            Debug.LogError( SaveImageToGallery( _saveImage,
                                                selfieFileName,
                                                (path) =>
                                                {
                                                    Debug.LogError( $"1 ROBIN SELFIE: path: {path}" );

                                                    storedPath = path;
#if UNITY_ANDROID || UNITY_IOS
                                                    if ( share )
                                                    {
                                                        EvviNex.TRoutines.TRoutine.Start( NetworkManager.PreparePhotonForExtendedPause( () =>
                                                        {
                                                            u.BellaRenFirebase.GenerateInvite( false,
                                                                                                             ( link ) =>
                                                                                                             {
                                                                                                                 new NativeShare().AddFile( path, "image/jpeg" )
                                                                                                                                  .SetTarget( target )
                                                                                                                                  .SetTitle( "Share Picture" )
                                                                                                                                  .SetSubject( u.BellaRenFirebase.ConfigGetString( "shareText" ) )
                                                                                                                                  .SetText( link )
                                                                                                                                  .Share();
                                                                                                             } );
                                                        } ), true );
                                                    }
#endif
                                                } ) );

            _components.pictureSavedContainer.SetActive( showSavedScreen );
            _components.saveOrShareContainer.gameObject.SetActive( false );


            if ( share )
            {
                // GA Events below  -----------------------------------------
                UGen.GALogEvent( "SelfieShare" );
                // GA Events above  -----------------------------------------
            }

            if ( share )
            {
                ProgressionDataManager.SyncAggregateMetricWithServer( ProgressionMetric.SelfiesShared, 1 );
            }
        } ), true);
    }

    string GenerateFileName()
    {
        return "Selfie" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
    }

	public static NativeGallery.Permission SaveImageToGallery( Texture2D texture2D, string title, Action<string> onComplete )
	{
		return NativeGallery.SaveImageToGallery( texture2D, "Daldatec", title, ( error, path ) =>
		{
			if ( path != null )
				onComplete( path );

			if ( error != null )
				Debug.LogError( error );
		});
	}

    void ResetSocialPlatformsChecks()
    {
        hasFacebook = false;
        hasFacebookLite = false;
        hasFacebookMessengerLite = false;
        hasFacebookMessenger = false;
        hasSnapchat = false;
        hasDiscord = false;
        hasTwitter = false;
        hasInstagram = false;
        _hasSocialApp = false;
    }

    void VerifySocialPlatforms()
    {
        ResetSocialPlatformsChecks();
#if UNITY_ANDROID
        VerifyAndroidSocialPlatforms();
#elif UNITY_IOS
        VerifyIOSSocialPlatforms();
#endif

        _hasSocialApp = (hasFacebook ||
                         hasFacebookLite ||
                         hasFacebookMessenger ||
                         hasFacebookMessengerLite || 
                         hasSnapchat ||
                         hasInstagram ||
                         hasTwitter ||
                         hasDiscord);

        _components.facebook.interactable = (hasFacebook || hasFacebookLite);
        _components.messenger.interactable = (hasFacebookMessenger || hasFacebookMessengerLite);
        _components.snapchat.interactable = (hasSnapchat);
        _components.discord.interactable = (hasDiscord);
        _components.twitter.interactable = (hasTwitter);
        _components.instagram.interactable = (hasInstagram);

        var allButtons = new List<Button>()
        {
            _components.facebook,
            _components.messenger,
            _components.twitter,
            _components.instagram,
            _components.snapchat,
            _components.discord,
        };
        
        foreach(var button in allButtons)
        {
            if(!button.interactable)
            {
                button.transform.SetAsLastSibling();
            }
        }
    }

    void VerifyAndroidSocialPlatforms()
    {
        AndroidJavaObject activity    = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ).GetStatic<AndroidJavaObject>( "currentActivity" );
        AndroidJavaObject pm          = activity.Call<AndroidJavaObject>( "getPackageManager" );
        AndroidJavaObject installList = pm.Call<AndroidJavaObject>( "getInstalledPackages", 0 );

        int size = installList.Call<int>( "size" );
        for ( int i = 0 ; i < size ; i++ )
        {
            string package = installList.Call<AndroidJavaObject>( "get", i ).Get<string>( "packageName" );

            if ( hasFacebook == false && package == _facebookPackageName )          { hasFacebook = true;  }
            if ( hasFacebookLite == false && package == _facebookLitePackageName )  { hasFacebookLite = true; }
            if ( hasFacebookMessengerLite == false && package == _facebookMessengerLitePackageName ) { hasFacebookMessengerLite = true; }
            if ( hasFacebookMessenger == false && package == _facebookMessengerPackageName ) { hasFacebookMessenger = true; }
            if ( hasSnapchat == false && package == _snapchatPackageName){ hasSnapchat = true;   }
            if ( hasDiscord == false && package == _discordPackageName)  { hasDiscord = true;    }
            if ( hasTwitter == false && package == _twitterPackageName)  { hasTwitter = true;    }
            if ( hasInstagram == false && package == _instagramPackageName){ hasInstagram = true; }
        }

        if ( hasFacebook )           { _installedFacebookPackage  = _facebookPackageName;          }
        else if ( hasFacebookLite )  { _installedFacebookPackage  = _facebookLitePackageName; }

        if ( hasFacebookMessenger )           { _installedMessengerPackage = _facebookMessengerPackageName; }
        else if (hasFacebookMessengerLite)    { _installedMessengerPackage = _facebookMessengerLitePackageName;      }
    }

    void VerifyIOSSocialPlatforms()
    {

    }
}
