/*
 * Acts as a race checkpoint that registers with RaceGoalManager on Start and unregisters on
 * destroy unless the game is quitting. Trigger entries during the destruction state by the local
 * player, or by that player's current gizmo, call TryCollect. When a race is active and this is
 * the current uncollected goal, TryCollect plays a sound and effect, raises its collect count,
 * deactivates itself and notifies the manager. UpdateVisuals turns on one of four cosmetic sets,
 * and the text billboard turns only around the vertical axis to face the camera.
 */
using System;
using UnityEngine;
using u;

public class RaceGoal : MonoBehaviour
{
    [Serializable]
    private class Components
    {
        [Header("Cosmetics")]
        [SerializeField]
        internal GameObject[] defaultCosmetics;

        [SerializeField]
        internal GameObject[] defaultTargetCosmetics;


        [Space(15f)]
        [SerializeField]
        internal GameObject[] finishCosmetics;

        [SerializeField]
        internal GameObject[] finishTargetCosmetics;

        [SerializeField]
        internal Transform billboard;

        [Header("Text")]
        [Space(15f)]
        [SerializeField]
        internal TMPro.TextMeshPro[] text;
    }

    [Serializable]
    private class Data
    {
        [SerializeField]
        internal Vector3 textBillboardOffset;

        /// <summary>
        /// Not serialized; counts collections across laps and is compared with the completed lap
        /// count.
        /// </summary>
        internal int collectCount;
    }

    [Serializable]
    private class Prefabs
    {
        [SerializeField]
        internal GameObject collectEffect;

        [SerializeField]
        internal GameObject finishCollectEffect;
    }

    [SerializeField]
    private Components _components;

    [SerializeField]
    private Data _data;

    [SerializeField]
    private Prefabs _prefabs;

    private bool IsCurrentGoal => this == RaceGoalManager.instance.CurrentGoal;
    /// <summary>
    /// On laps before the last, the last goal counts as a normal checkpoint.
    /// </summary>
    private bool IsFinalGoal => this == RaceGoalManager.instance.FinalGoal && MiniGame.RaceComposable.activeInstance.IsFinalLap;
    /// <summary>
    /// Example: with no laps completed, one collection gives 1 &gt; 0, so it is collected; once a
    /// lap completes, 1 &gt; 1 is false and the goal can be collected again.
    /// </summary>
    public bool IsCollected => _data.collectCount > RaceGoalManager.instance.Race.CompletedLapCount;

    private void LateUpdate()
    {
        UpdateTextBillboard();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Entries outside the destruction state are ignored.
        if (GameStateManager.gameState != GameState.destruction) return;
        // A gizmo is checked first; otherwise the collider's parents are searched for a
        // PlayerCharacter.
        var gizmo = GizoStaticHelper.GetGizmo(other);
        if(gizmo != null)
        {
            ProcessEntry(gizmo);
        }
        else
        {
            var playerCharacter = other.gameObject.GetComponentInParent<PlayerCharacter>();
            if (playerCharacter != null)
                ProcessEntry(playerCharacter);
        }
    }

    private void Start()
    {
        Register();
    }

    private void OnDestroy()
    {
        if (StatisticsManager.isQuitting)
            return;

        Unregister();
    }

    private void Register()
    {
        RaceGoalManager.instance.Register(this);
    }

    private void Unregister()
    {
        RaceGoalManager.instance.Unregister(this);
    }

    public void ResetCollectCount()
    {
        _data.collectCount = 0;
    }

    internal void SetValue(int value)
    {
        foreach (var text in _components.text)
        {
            text.text = value.ToString();
        }
    }

    internal void UpdateVisuals()
    {
        var isFinalGoal = IsFinalGoal;
        var isCurrentGoal = IsCurrentGoal;

        // While laps remain, the last goal shows the next lap number, for example "LAP 2" after
        // one completed lap, replacing the number set by SetValue.
        if (this == RaceGoalManager.instance.FinalGoal && !MiniGame.RaceComposable.activeInstance.IsFinalLap)
        {
            foreach (var text in _components.text)
            {
                text.text = $"LAP {MiniGame.RaceComposable.activeInstance.CompletedLapCount + 1}";
            }
        }

        // The four conditions exclude one another, so exactly one cosmetic set is active.
        SetGameObjectArrayState(!isCurrentGoal && !isFinalGoal, _components.defaultCosmetics);
        SetGameObjectArrayState(!isCurrentGoal && isFinalGoal, _components.finishCosmetics);
        SetGameObjectArrayState(isCurrentGoal && !isFinalGoal, _components.defaultTargetCosmetics);
        SetGameObjectArrayState(isCurrentGoal && isFinalGoal, _components.finishTargetCosmetics);
    }

    private void ProcessEntry(Gizmo gizmo)
    {
        // The gizmo must be spawned by the local user and also be the local character's current
        // gizmo.
        if (gizmo.spawnerUGid != LoginManager.ugid || PlayerCharacter.localInstance.GetGizmo() != gizmo)
            return;

        TryCollect();
    }

    private void ProcessEntry(PlayerCharacter playerCharacter)
    {
        if (playerCharacter.GetUgid() != LoginManager.ugid)
            return;

        TryCollect();
    }

    private void TryCollect()
    {
        if (!MiniGame.RaceComposable.HasActiveRace)
        {
            return;
        }

        if (!IsCurrentGoal)
            return;

        if (IsCollected)
            return;

        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(IsFinalGoal ? "CrossFinishLine" : "PassCheckpoint");

        Instantiate(IsFinalGoal ? _prefabs.finishCollectEffect : _prefabs.collectEffect, transform.position, transform.rotation);

        var race = RaceGoalManager.instance.Race;
        // The rank panel appears only at the final goal on the final lap while QuickMatchRace is
        // enabled; every other collection shows the edge effect.
        if (IsFinalGoal && race.IsFinalLap && MiniGame.QuickMatchRace.instance.enabled)
        {
            RaceCrossGoalManager.instance.Show(race.GetRank(LoginManager.ugid), race.ElapsedTime);
        }
        else
        {
            HUDEdgeEffectManager.instance.Show(HUDEdgeEffect.CrossGoal);
        }

        // Raised before CollectGoal, which acts only when CurrentGoal.IsCollected is true.
        _data.collectCount++;

        gameObject.SetActive(false);

        RaceGoalManager.instance.CollectGoal(this);
    }

    private void UpdateTextBillboard()
    {
        if (_components.text == null)
            return;

        if (CameraManager.camera == null) return;

        var goalPos = _components.billboard.transform.position;
        // Both heights are zeroed, so the look rotation is flat and the billboard only yaws.
        goalPos.y = 0;

        var playerPos = CameraManager.camera.transform.position;
        playerPos.y = 0;

        // Get the rotation between the player and the text transform
        var targetRotation = (Quaternion.LookRotation(goalPos - playerPos) * Quaternion.Euler(_data.textBillboardOffset));

        _components.billboard.transform.rotation = targetRotation;
    }

    private void SetGameObjectArrayState(bool state, GameObject[] gameObjects)
    {
        foreach (var cosmetic in gameObjects)
            cosmetic.SetActive(state);
    }
}
