using UnityEngine;

/// <summary>
/// This class handles drawing team flags/icons and colorizing them appropriately.
/// It also is responsible for distance a team checks the flags the flag returns the closest flags distance.
/// </summary>
public class TeamMarkerVoxel : VoxelData {
    private bool isCommonsMaker => voxelType == VoxelType.welcomeMat;

    //we need a custom enable/disable behavior that's independent of whether the voxels are visible,
    //since that is always manually disabled on the commons maker.
    private void OnEnable() {
      // Registering on enable rather than on visibility keeps the marker listed while its visuals
      // are switched off.
      UGen.Add(ref Team.markerVoxels, this);
      // Setting the dirty flag tells Team that the marker list changed and dependent data must be
      // rebuilt.
      Team.teamMarkersDirty = true;
      if (ScoreManager.isRace) {
        var tr = transform;
        //destroy outpost flag voxel
        var count      = tr.childCount;
        // Children are destroyed in reverse order so the child count stays valid while the loop
        // runs.
        while (--count >= 0) {
          DestroyImmediate(tr.GetChild(count).gameObject);
        }

        //get prefab visuals
        var spawnMesh = SingleMonoBehaviour<PrefabLoader>.instance.raceSpawnMesh;

        // In race mode, if no race mesh is loaded, the block is left with no children and no
        // replacement visuals.
        if (spawnMesh) {
          //add components from prefab
          var meshForCar = spawnMesh.GetComponent<MeshFilter>().sharedMesh;
          gameObject.AddComponent<MeshFilter>().sharedMesh = meshForCar;
          gameObject.AddComponent<MeshRenderer>().sharedMaterial =
            spawnMesh.GetComponent<MeshRenderer>().sharedMaterial;

          //copy the collider
          var boxCollider = GetComponent<BoxCollider>();
          var bc = spawnMesh.GetComponent<BoxCollider>();
          // Only the center and size are copied, so the block keeps its own BoxCollider component.
          boxCollider.center = bc.center;
          boxCollider.size = bc.size;
        }
      }
    }
    private void OnDisable() {
      UGen.RemoveObject(ref Team.markerVoxels, this);
      Team.teamMarkersDirty = true;
    }

    protected new void Start() {
      base.Start();

      //update the color of the ghost block
      var teamIndex = (byte)Team.GetMarkerVoxels().GetIndexOfObject(this);
      SetTeamColor(teamIndex);
      var ghost = ConstructionManager.placeholderBlock;
      if(ghost && ghost.GetVoxelType() == VoxelType.teamMarker) {
        // The ghost block uses the next index, the colour the next placed marker would get.
        ghost.GetComponentInChildren<MeshRenderer>().material.color = Team.GetTeamColor((byte)(teamIndex + 1)).primary;
      }
    }

    /// <summary>
    ///   <para>Sets the team color of the flag or icon based on it's position in the teamMarkers array.</para>
    /// </summary>
    /// <param name="team">Position in the teamMarkers array this block is in, 0 based.</param>
    private void SetTeamColor(byte team) {
      // The welcome mat and race mode have no Spin/TeamColor child, so recolouring is skipped for
      // them.
      if (isCommonsMaker || ScoreManager.isRace) return;
      Color c = Team.GetTeamColor(team).primary;
      Transform child = transform.Find("Spin/TeamColor");
      child.Find("Flag").GetComponent<MeshRenderer>().material.color = c;
      MeshRenderer[] componentsInChildren = child.Find("FX_Beacon").GetComponentsInChildren<MeshRenderer>();
      foreach (var mr in componentsInChildren) {
        mr.material.SetColor(MaterialProp.TintColor, c);
      }
    }

    /// <summary>
    /// if the number of connections changes, we need to recolor all team data blocks
    /// </summary>
    public static void UpdateAllTeamMarkerColors() {
      byte myIndex = 0;
      // Null entries are skipped and do not use up an index, so the surviving markers get
      // consecutive colours.
      foreach (var row in Team.GetMarkerVoxels()) {
        if (row != null) {
          var marker = row.GetComponent<TeamMarkerVoxel>();
          marker.SetTeamColor(myIndex++);
        }
      }
    }

    internal void Hide() {
      for (int index = 0; index < transform.childCount; ++index) {
        transform.GetChild(index).gameObject.SetActive(false);
      }

      GetComponent<Collider>().enabled = false;
    }

    public override void ModeChanged(GameState priorState) {
      base.ModeChanged(priorState);
      
      if (!isCommonsMaker) {
        //disable rotation while constructing
        if (GameStateManager.isStateConstruction && SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableSpinningGoal)) {
          var idleAnimator = GetComponentInChildren<IdleAnimator>(true);
          if (idleAnimator) idleAnimator.enabled = false;
        }

        //re-enable rotation during destruction and preview
        if (GameStateManager.isStateDestruction || GameStateManager.isStateLobby || NetworkManager.isJoinLevel ||NetworkManager.isMenuToLevel ) {
          if (SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableSpinningGoal)) {
            var idleAnimator = GetComponentInChildren<IdleAnimator>(true);
            if (idleAnimator) idleAnimator.enabled = true;
          }
        }


        // Pre-lobby and tutorial hide the marker whatever the game state.
        if (NetworkManager.isPreLobby || NetworkManager.isTutorial) {
          bool isOutpost = GameStateManager.IsInOutpost;
          Hide();
        } else if (ScoreManager.isDaldatecBall && GameStateManager.isStateDestruction) {
          Hide();
        } else if (ScoreManager.isRace && GameStateManager.isStateDestruction) {
          //disable collision in race mode during game
          GetComponent<Collider>().enabled = false;
        } else {
          var tc = transform.Find("Spin/TeamColor/FX_Beacon");
          // The beacon effect is shown only during destruction.
          if (tc) tc.gameObject.SetActive(GameStateManager.isStateDestruction);
        }
      }
    }
  }
