/*
 * Runs the loading screen. The first SetStatus only reveals the splash container. Each later call
 * hides the splash and early-access views, unloads the splash sprite, resets the bar, shows the
 * given status and picks a loading image for the art type. While the game is in its early menus, a
 * coroutine started in Start replaces the text with a random tip every five real-time seconds.
 * Enabling the object restarts a looping progress-bar animation, and FadeIn and FadeOut show or
 * hide the parent after raising its canvas sorting order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using EvviNex;
using EvviNex.TRoutines;
using TMPro;

public class SplashScreen : SingleMonoBehaviour<SplashScreen>
{
    // Sprites
    [SerializeField]
    private LoadingImageDefinition[] _loadingImageDefinitions;

    [SerializeField]
    private TextMeshProUGUI loadingText;

    [SerializeField]
    private GameObject loadingBarBackground;

    [SerializeField]
    private GameObject earlyAccessContainer;


    [Serializable]
    private class LoadingImageDefinition
    {
        [SerializeField]
        internal Sprite[] sprites;

        [SerializeField]
        internal LoadingScreenArtType type;

        internal List<int> ignoredIndices = new List<int>();
    }

    [Serializable]
    private class Components
    {
        [SerializeField]
        internal Image loadingScreenImage;

        [SerializeField]
        internal GameObject splashContainer;

        [SerializeField]
        internal Image progressImage;

        [SerializeField]
        internal RectTransform loadingBarContainer;
    }

    [SerializeField]
    private Components _components;

    [Serializable]
    private class Data
    {
        [SerializeField]
        internal Sprite fallbackLoadingSprite;

        [SerializeField]
        internal Sprite splashSprite;

        internal bool isRandomLoadMessage = false;

        internal float progress = 0f;

        internal string status = "Connecting";

        internal bool firstDisplay = true;
    }

    private Data _data = new Data();

    internal String blockStatus = "";

    TRoutine loadingTRoutine = TRoutine.Null;

    public bool IsVisible {
        get { return gameObject.activeInHierarchy; }
    }

    private Canvas canvas;
    public Canvas Canvas => transform.GetComponentInParentIfNull(ref canvas);

    void UpdateCanvasSortingOrder()
    {
        if (Canvas != null)
        {
            Canvas.sortingOrder = 32766;
        }
    }

    void Start()
    {
        // Start assumes the parent carries a Canvas, which it points at the UI camera.
        transform.parent.GetComponent<Canvas>().worldCamera = CameraManager.uiCamera;
        StartCoroutine(ShowTips());
    }

    internal void SetStatus(LoadingScreenArtType loadingScreenArt, String status)
    {
        // The status text and art type passed to the first call are not applied.
        if (_data.firstDisplay)
        {
            _components.splashContainer.SetActive(true);
            _data.firstDisplay = false;
        }
        else
        {
            earlyAccessContainer.SetActive(false);
            _components.splashContainer.SetActive(false);

            if (_data.splashSprite != null)
            {
                // Nulling the field after unloading means the splash sprite is released only once.
                Resources.UnloadAsset(_data.splashSprite);
                _data.splashSprite = null;
            }

            _data.progress = 0f;

            _data.status = status;
            loadingText.text = status;

            _data.isRandomLoadMessage = false;

            SetImage(loadingScreenArt);
        }
    }

    void SetImage(LoadingScreenArtType loadingScreenArtType)
    {
        LoadingImageDefinition imageDefinition =
            Array.Find(_loadingImageDefinitions, l => l.type == loadingScreenArtType);

        // A missing art type, or one with no sprites, falls back to the Default definition; if
        // that is also missing or empty, the fallback sprite is used.
        if (imageDefinition == null || imageDefinition.sprites.Length == 0)
        {
            imageDefinition = Array.Find(_loadingImageDefinitions, l => l.type == LoadingScreenArtType.Default);
        }

        if (imageDefinition != null && imageDefinition.sprites.Length > 0)
        {
            // New Sprite values not already used
            int index;
            // The loop redraws until the index is not in recent use; the length check lets a
            // single-sprite list stop at once with index 0.
            do
            {
                index = UnityEngine.Random.Range(0, imageDefinition.sprites.Length);
            } while (imageDefinition.ignoredIndices.Contains(index) && imageDefinition.sprites.Length > 1);

            // Clearing once all but one sprite are used, then adding the current pick, shows every
            // sprite once per cycle with no repeat across cycles. With three sprites, picks 1 and
            // 0 fill the list, so the next pick must be 2, which clears the list and leaves only 2
            // excluded.
            if (imageDefinition.ignoredIndices.Count >= imageDefinition.sprites.Length - 1)
            {
                imageDefinition.ignoredIndices.Clear();
            }

            imageDefinition.ignoredIndices.Add(index);

            _components.loadingScreenImage.sprite = imageDefinition.sprites[index];
        }
        else
        {
            _components.loadingScreenImage.sprite = _data.fallbackLoadingSprite;
        }
    }

    IEnumerator ShowTips()
    {
        while (true)
        {
            // The coroutine stops for good once the early menus end; nothing here restarts it.
            if (GameStateManager.isStateEarlyMenus == false)
            {
                yield break;
            }
            ShowRandomTip();
            // A real-time wait keeps tips rotating even when the time scale is zero.
            yield return new WaitForSecondsRealtime(5.00f);
        }
    }

    public void ShowRandomTip()
    {
        _data.isRandomLoadMessage = true;
        _data.status = SceneLoader.GetRandomTip();
        loadingText.text = _data.status;
    }

    IEnumerator AnimateLoadingBar()
    {
        float time = Time.time;
        // Setting the previous time 0.1215 s back credits that much on the first step. Progress
        // counts seconds of scaled time; multiplied by 0.1215, the bar fills in about 8.2 s and
        // then wraps to empty.
        float deltaTime = time - 0.1215f;
        while (true)
        {
            float t = Time.time;
            _data.progress += t - deltaTime;
            deltaTime = t;
            SetProgress((_data.progress * 0.1215f) % 1f);

            yield return null;
        }
    }

    void SetProgress(float value)
    {
        _components.progressImage.fillAmount = value;
    }

    void OnEnable()
    {
        // Restart replaces any running animation each time the object is enabled.
        loadingTRoutine = loadingTRoutine.Restart(AnimateLoadingBar(), false);
    }

    public void FadeIn()
    {
        UpdateCanvasSortingOrder();
        transform.parent.gameObject.SetActive(true);
    }

    public void FadeOut()
    {
        UpdateCanvasSortingOrder();
        transform.parent.gameObject.SetActive(false);
    }
}
