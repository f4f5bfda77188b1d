/*
 * Kiosk block that acts as an NPC. It registers with NPCManager while it exists and starts a
 * conversation when grabbed. While a local player exists, each frame it may play a proximity
 * animation and turns toward the player. During dialogue it turns toward the camera instead.
 * Speaking state is passed to the child Animator as a bool parameter.
 */
using UnityEngine;

sealed class NPCVoxel : KioskBlock {

    [SerializeField]
    private float _proximityAnimationTriggerDistance = 12f;

    internal NPCWUIIndicator nPCWUIIndicator;

    [SerializeField]
    internal NPCCharacter nPCCharacter;

    [SerializeField]
    private string _proximityAnimationTriggerId;

    private float _nextAllowProximityAnimationTime;

    [SerializeField]
    internal string _speakingAnimation;

    protected override void Awake() {
        base.Awake();
        Register();
    }

    private void OnDestroy(){
        // While quitting, unregistering is skipped.
        if (StatisticsManager.isQuitting) {
            return;
        }
        UnRegister();
    }

    private void Update() {
        if (PlayerCharacter.localInstance == null) {
            return;
        }
        UpdateProximityAnimation();
        UpdateRotation();
    }

    private void Register() {
        SingleMonoBehaviour<NPCManager>.instance.RegisterNPC(this);
    }

    private void UnRegister() {
        SingleMonoBehaviour<NPCManager>.instance.UnregisterNPC(this);
    }

    public override GameObject Grabbed() {
        SingleMonoBehaviour<NPCManager>.instance.SpeakWith(this);
        gameObject.ClearOutline();
        return base.Grabbed();
    }

    private void UpdateProximityAnimation() {
        // Distance is measured in world units, 12 by default.
        if (Vector3.Distance(transform.position, PlayerCharacter.localInstance.transform.position) <= _proximityAnimationTriggerDistance) {
            TriggerProximityAnimation();
        }
    }

    private void TriggerProximityAnimation() {
        if (SingleWindow<NPCDialogueView>.instance.isActiveAndEnabled) {
            return;
        }
        // Proximity animation only plays when the dialogue view is closed, a trigger id is set,
        // the 10-second cooldown has passed, and the NPC is in camera view.
        if (_proximityAnimationTriggerId == string.Empty) {
            return;
        }
        if (_nextAllowProximityAnimationTime > Time.time) {
            return;
        }
        if (!CameraManager.IsInView(new Unity.Mathematics.float3(transform.position.x, transform.position.y, transform.position.z))) {
            return;
        }
        Animator animator = gameObject.GetComponentInChildren<Animator>();
        if (animator != null) {
            animator.SetTrigger(_proximityAnimationTriggerId);
        }
        // The cooldown restarts even if no Animator was found. Example: a trigger at 30 s blocks
        // the next one until 40 s.
        _nextAllowProximityAnimationTime = Time.time + 10f;
    }

    private void UpdateRotation() {
        Vector3 target = (
            SingleWindow<NPCDialogueView>.instance.isActiveAndEnabled ? SingleMonoBehaviour<CameraManager>.instance.transform : PlayerCharacter.localInstance.transform
        ).position - transform.position;
        // Only the yaw of the look direction is kept, so the NPC turns but never tilts.
        transform.eulerAngles = new Vector3(0f, Quaternion.LookRotation(target).eulerAngles.y, 0f);
        if (nPCWUIIndicator != null) {
            nPCWUIIndicator.transform.rotation = transform.rotation;
        }
    }

    internal void StartedSpeaking() {
        Animator animator = gameObject.GetComponentInChildren<Animator>();
        if (animator != null) {
            animator.SetBool(_speakingAnimation, true);
        }
    }

    internal void StoppedSpeaking() {
        Animator animator = gameObject.GetComponentInChildren<Animator>();
        if (animator != null) {
            animator.SetBool(_speakingAnimation, false);
        }
    }
}
