/*
 * Runs the gizmo assembly sequence: PlayAssembly hides the top bar and HUD, fixes the camera,
 * poses the local player and starts the level's assembly animation, parts effect and particles,
 * while Update animates a typing title. When the parts effect reports completion, PlayComplete
 * shows the completion title, emote and particles and starts an unscaled countdown that ends in
 * Cleanup. Cleanup restores the HUD, camera control, player physics and level transform, then
 * starts saving. Skip jumps straight to Cleanup. Pause and Unpause freeze and resume every running
 * piece for the selfie button.
 */
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;

public class GizmoAssemblyManager : SingleMonoBehaviour<GizmoAssemblyManager>
{
    /// <summary>
    /// Title revealed one character at a time while assembling; OnEnable splits it into
    /// _assemblingStrings.
    /// </summary>
    string _assemblingString = "FINALIZING...";
    /// <summary>
    /// Seconds of unscaled time between PlayComplete and the automatic Cleanup.
    /// </summary>
    float _cleanUpDelay = 5f;
    /// <summary>
    /// Seconds of scaled time per revealed title character.
    /// </summary>
    float _newCharacterDelay = 0.1f;
    [SerializeField] Components _components;

    [System.Serializable] class Components
    {
        [SerializeField] internal GameObject container;
        [SerializeField] internal TextMeshProUGUI titleText;
    }

    GameObject _assemblyParticleEffect;
    GameObject _completeParticleEffect;

    /// <summary>
    /// Static, so other code can test it. Set in PlayAssembly and cleared in Cleanup; PlayComplete
    /// checks it, so a completion callback arriving after Skip changes nothing.
    /// </summary>
    internal static bool assembling;
    char[] _assemblingStrings;
    string _activeTitleText;
    float _cleanUpDelayProgress;
    bool _updateCleanup;
    bool _paused;
    bool _updatingAssembleText;
    float _newCharacterDelayProgress;
    /// <summary>
    /// Number of leading title characters shown; counts up and wraps to zero.
    /// </summary>
    int _characterRange;

    void OnEnable()
    {
        // UpdateText indexes this array, so it must exist before assembly starts.
        _assemblingStrings = _assemblingString.ToCharArray();
    }

    void Update()
    {
        // While paused, both the title animation and the cleanup countdown stop, and the countdown
        // resumes where it left off after Unpause.
        if (_paused) return;

        UpdateCleanUp();
        UpdateText();
    }

    void UpdateText()
    {
        if (!_updatingAssembleText) return;

        _newCharacterDelayProgress += Time.deltaTime;

        // With 13 characters and 0.1 s per step, the range climbs 1, 2, ... 12 over 1.2 s.
        // Reaching 13 wraps it to 0, so the title blanks and starts again.
        if (_newCharacterDelayProgress >= _newCharacterDelay)
        {
            _newCharacterDelayProgress = 0f;
            _characterRange++;
            if (_characterRange >= _assemblingStrings.Length) _characterRange = 0;
        }

        // The title is rebuilt from the first _characterRange characters every frame, even when
        // the range did not change.
        _activeTitleText = string.Empty;

        for (var i = 0; i < _characterRange; i++) _activeTitleText += _assemblingStrings[i].ToString();
        _components.titleText.text = _activeTitleText;
    }

    void UpdateCleanUp()
    {
        if (!_updateCleanup) return;

        // Unscaled time keeps this countdown running when Time.timeScale is zero, unlike the title
        // animation, which uses scaled time.
        _cleanUpDelayProgress += Time.unscaledDeltaTime;

        if (_cleanUpDelayProgress >= _cleanUpDelay)
        {
            // Cleared before Cleanup so the countdown cannot fire twice; Cleanup also clears it
            // for the Skip path.
            _updateCleanup = false;
            Cleanup();
        }
    }

    internal void Show() { _components.container.SetActive(true); }
    internal void Hide() { _components.container.SetActive(false); }
    /// <summary>
    /// The countdown is reset and held off here and only armed by PlayComplete, so Cleanup cannot
    /// run before the parts effect finishes unless Skip is called.
    /// </summary>
    internal void PlayAssembly()
    {
        Show();
        _updatingAssembleText = true;

        BuildTopBar.instance.gameObject.SetActive(false);
        _cleanUpDelayProgress = 0f;
        _updateCleanup = false;
        assembling = true;

        SetHudActive(false);

        ConstructionManager.SetBuildState(ConstructionManager.BuildState.None);
        ConstructionManager.GetUpperBound();

        // Fixed camera pose with manual updates, so normal camera logic leaves it alone; Unpause
        // re-applies the same pose.
        CameraManager.camera.transform.position = new Vector3(-13.5f, 5.5f, -13.5f);
        CameraManager.camera.transform.rotation = Quaternion.Euler(5f, 45f, 0f);
        CameraManager.IsManualCameraUpdate = true;

        GameStateManager.instance.UpdateGridScale(true);

        // The player is shown and taken out of physics with its collider off and body kinematic,
        // then doubled in size and placed for the scene. Cleanup restores the collider, physics
        // and unit scale.
        PlayerCharacter.localInstance.gameObject.SetActive(true);
        PlayerCharacter.localInstance.GetComponent<Collider>().enabled = false;
        PlayerCharacter.localInstance.GetComponent<Rigidbody>().isKinematic = true;
        PlayerCharacter.localInstance.transform.localScale = new Vector3(2f, 2f, 2f);
        PlayerCharacter.localInstance.transform.position = new Vector3(-2f, 0f, -10f);
        PlayerCharacter.localInstance.transform.eulerAngles = new Vector3(0, -115, 0);

        PlayerCharacter.localInstance.ExpressEmote(Animator.StringToHash("emGizmoAssemble"));

        ConstructionGameStateManager.level.GetComponent<Animation>()?.Play("GizmoAssemble");
        var ape = ConstructionGameStateManager.level.GetComponent<AssemblePartsEffect>();
        ape.Play();
        // PlayComplete runs when the parts effect finishes; its assembling check makes a callback
        // after Skip do nothing.
        ape.onComplete += () => { PlayComplete(); };

        // Kept so PlayComplete can destroy it and Pause, Unpause and Cleanup can reach it.
        _assemblyParticleEffect = Instantiate(ConstructionGameStateManager.instance.saveAssembleEffectPrefab, Vector3.up, Quaternion.identity);
    }

    /// <summary>
    /// Ends the typing title, shows the final title, arms the cleanup countdown and swaps the
    /// assembly particles for the completion ones.
    /// </summary>
    void PlayComplete()
    {
        if (!assembling) return;
        _updatingAssembleText = false;
        _components.titleText.text = "GIZMO COMPLETE!";

        _updateCleanup = true;

        PlayerCharacter.localInstance.ExpressEmote(Animator.StringToHash("emGizmoComplete"));

        ConstructionGameStateManager.level.GetComponent<Animation>()?.Play("GizmoComplete");

        Destroy(_assemblyParticleEffect);
        _completeParticleEffect = Instantiate(ConstructionGameStateManager.instance.saveEffectPrefab, Vector3.up, Quaternion.identity);
    }

    internal void Pause()
    {
        _paused = true;
        // Handing the camera back lets other camera code move it while paused, such as the selfie
        // camera.
        CameraManager.IsManualCameraUpdate = false;

        if (_assemblyParticleEffect != null) _assemblyParticleEffect.GetComponent<ParticleSystem>().Pause();
        if (_completeParticleEffect != null) _completeParticleEffect.GetComponent<ParticleSystem>().Pause();

        var anim = ConstructionGameStateManager.level.GetComponent<Animation>();
        // Speed 0 freezes both clips in place; Unpause sets speed 1 to resume them from the same
        // point.
        anim["GizmoAssemble"].speed = 0;
        anim["GizmoComplete"].speed = 0;
        PlayerCharacter.localInstance.animator.speed = 0;

        ConstructionGameStateManager.level.GetComponent<AssemblePartsEffect>().Pause();
    }

    internal void Unpause()
    {
        // Unpause re-shows the container hidden by UE_Selfie, hides the HUD again and re-applies
        // the camera pose, since each of these may have changed while paused.
        _paused = false;

        SetHudActive(false);
        _components.container.SetActive(true);

        if (_assemblyParticleEffect != null) _assemblyParticleEffect.GetComponent<ParticleSystem>().Play();
        if (_completeParticleEffect != null) _completeParticleEffect.GetComponent<ParticleSystem>().Play();

        CameraManager.IsManualCameraUpdate = true;
        CameraManager.camera.transform.position = new Vector3(-13.5f, 5.5f, -13.5f);
        CameraManager.camera.transform.rotation = Quaternion.Euler(5f, 45f, 0f);

        var anim = ConstructionGameStateManager.level.GetComponent<Animation>();
        anim["GizmoAssemble"].speed = 1;
        anim["GizmoComplete"].speed = 1;
        PlayerCharacter.localInstance.animator.speed = 1;

        PlayerCharacter.localInstance.ExpressEmote(Animator.StringToHash("emGizmoAssemble"));

        ConstructionGameStateManager.level.GetComponent<AssemblePartsEffect>().Unpause();
    }

    internal void Skip()
    {
        // Because Cleanup clears assembling, a later completion callback from the parts effect
        // returns early in PlayComplete.
        Cleanup();
    }

    /// <summary>
    /// Reached from the countdown or from Skip. Undoes PlayAssembly's changes, collects build
    /// metrics, stops the parts effect and animation, resets the level to the origin at unit scale,
    /// destroys the particle effects, then starts the save routine and the splash fade.
    /// </summary>
    public void Cleanup()
    {
        assembling = false;
        _updateCleanup = false;

        BuildTopBar.instance.gameObject.SetActive(true);
        Hide();
        SetHudActive(true);

        CameraManager.IsManualCameraUpdate = false;

        SaveLoadManager.CollectGizmoBuildMetrics();

        ConstructionGameStateManager.level.GetComponent<AssemblePartsEffect>().Skip();
        // Both Stop calls use the null-conditional, so a level without Animation is skipped here
        // and further down.
        ConstructionGameStateManager.level.GetComponent<Animation>()?.Stop();

        PlayerCharacter.localInstance.GetComponent<Collider>().enabled = true;
        PlayerCharacter.localInstance.GetComponent<Rigidbody>().isKinematic = false;
        PlayerCharacter.localInstance.transform.localScale = new Vector3(1f, 1f, 1f);

        ConstructionGameStateManager.level.GetComponent<Animation>()?.Stop();

        ConstructionGameStateManager.level.transform.position = Vector3.zero;
        ConstructionGameStateManager.level.transform.rotation = Quaternion.identity;
        ConstructionGameStateManager.level.transform.localScale = Vector3.one;

        // The null checks cover a Skip before PlayComplete, when no completion effect exists yet.
        if (_assemblyParticleEffect != null) Destroy(_assemblyParticleEffect);
        if (_completeParticleEffect != null) Destroy(_completeParticleEffect);

        TRoutine.Start(BuildTopBar.instance.SaveGizmoRoutine(), true);
        SplashScreen.instance.FadeIn();
    }

    void SetHudActive(bool value)
    {
        // Wallet and mobile controls may be absent, hence the null-conditionals; the top bar's
        // HideAll gets false whatever value is.
        HUDBehaviour<Wallet>.instance?.gameObject.SetActive(value);
        BuildTopBar.instance.HideAll(false);
        MobileInputCanvasController.instance?.constructionControls.SetActive(value);
    }

    public void UE_Skip() { Skip(); }
    /// <summary>
    /// Hides the assembly overlay, freezes the sequence and opens the selfie camera; Unpause
    /// restores the overlay afterwards.
    /// </summary>
    public void UE_Selfie()
    {
        _components.container.SetActive(false);
        Pause();
        SelfieCameraController.instance.Push(false);
        UGen.GALogEvent("EntryInSelfieGizmoSave");
    }
}
