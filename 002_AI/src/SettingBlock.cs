/*
 * Setting blocks switch game rules by their presence. A shared static array counts the enabled
 * blocks for each Setting, and SettingBlockStatic reads those counts. Each block maps its voxel
 * type to a Setting, adds one to that count when enabled, and subtracts one when disabled. In play
 * mode, a block can hide its renderers and colliders. When the last block of a setting is
 * destroyed during play in daldatec ball, the jetpack or spinning-goal behavior it disabled is
 * restored.
 */
using DarkTonic.MasterAudio;
using u;
using UnityEngine;

public class SettingBlock : VoxelData
{
    public enum Setting
    {
        disableMelee = 0,
        ctfPlus1Point,
        deathAndRespawn,
        ammoPlus5,
        ammoMinus5,
        startAtFlag,
        forceTimeTrial,
        disableDash,
        disableAutoJetpack,
        disableSpinningGoal,
        singleJump,

        /// <summary>
        /// count is not a setting; it sizes the settings array.
        /// </summary>
        count,
    }

    /// <summary>
    /// This holds the number of enabled blocks for each setting, shared by all instances; any
    /// nonzero value means the setting is active.
    /// </summary>
    static public int[] settings = new int[(int)Setting.count];

    [SerializeField] bool hideOnPlay;

    /// <summary>
    /// The block's voxel type is mapped to its Setting; an unknown type logs an error and returns
    /// count.
    /// </summary>
    Setting GetSetting()
    {
        switch (voxelType)
        {
            case VoxelType.ammoMinus5:
                return Setting.ammoMinus5;
            case VoxelType.ammoPlus5:
                return Setting.ammoPlus5;
            case VoxelType.settingCtfPlus1Point:
                return Setting.ctfPlus1Point;
            case VoxelType.disableMelee:
                return Setting.disableMelee;
            case VoxelType.settingDeathAndRespawn:
                return Setting.deathAndRespawn;
            case VoxelType.teamStartBlock:
                return Setting.startAtFlag;
            case VoxelType.settingForceTimeTrial:
                return Setting.forceTimeTrial;
            case VoxelType.settingDisableDash:
                return Setting.disableDash;
            case VoxelType.settingDisableAutoJetpack:
                return Setting.disableAutoJetpack;
            case VoxelType.settingDisableSpinningGoal:
                return Setting.disableSpinningGoal;
            case VoxelType.settingSingleJump:
                return Setting.singleJump;
        }
        Debug.LogError("Invalid Setting block");
        return Setting.count;
    }

    void OnEnable()
    {
        settings[(int)GetSetting()]++;
        // With hideOnPlay, the block still counts toward its setting in play but cannot be seen or
        // touched.
        if (GameStateManager.isStateDestruction && this.hideOnPlay)
        {
            foreach (Renderer r in base.GetComponentsInChildren<Renderer>())
            {
                r.enabled = false;
            }
            foreach (Collider c in base.GetComponentsInChildren<Collider>())
            {
                c.enabled = false;
            }
        }
    }

    void OnDisable()
    {
        Setting setting = GetSetting();
        settings[(int)setting]--;
        // Restoration runs only when this was the last block of its setting, the state manager
        // exists, the game is in play, and the block is dying rather than simply being disabled.
        if (settings[(int)setting] != 0 || !SingleMonoBehaviour<GameStateManager>.instance || !GameStateManager.isStateDestruction || !isDying)
        {
            return;
        }
        switch (voxelType)
        {
            case VoxelType.settingDisableAutoJetpack:
                // In daldatec ball, losing the last jetpack block gives the jetpack back to
                // authoritative players who lack it.
                if (ScoreManager.isDaldatecBall)
                {
                    foreach (PlayerCharacter player in PlayerCharacter.allPlayers)
                    {
                        if (player.hasAuthority && !player.hasJetpack)
                        {
                            player.CmdSetJetpack(true);
                        }
                    }
                }
                return;
            case VoxelType.settingDisableSpinningGoal:
                if (ScoreManager.isDaldatecBall)
                {
                    // The spinning animation is turned back on for each team marker that has a
                    // "goal" child, and for that child as well.
                    foreach (TeamMarkerVoxel mark in Team.GetMarkerVoxels())
                    {
                        Transform goal = mark.transform.Find("goal");
                        if (goal)
                        {
                            GameObject go = goal.gameObject;
                            mark.GetComponent<IdleAnimator>().enabled = true;
                            go.GetComponent<IdleAnimator>().enabled = true;
                        }
                    }
                }
                return;
        }
    }
}
