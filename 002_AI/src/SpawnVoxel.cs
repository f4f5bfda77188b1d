using System.Collections;
using Photon.Pun;
using EvviNex.TRoutines;
using UnityEngine;
using AI.Core;

/// <summary>
/// This class handles spawning baddies for specific spawn blocks placed by the map designers.
/// This script should be attached to the spawn block.
/// </summary>
public class SpawnVoxel : VoxelData {
    public GameObject[] prefabs;
    private int     myId;
    private bool    firstSpawn;
    private const   float spawnRate = 8f;

    public override void ModeChanged(GameState priorState) {
      base.ModeChanged(priorState);
      if (GameStateManager.isStateDestruction) {
        // Every spawn block also hides itself at the end of this branch, so it is unseen during
        // play.
        firstSpawn = true;
        var objects = ScoreManager.GetBaddieSpawners();
        myId = objects.GetIndexOfObject(gameObject);
        if (ScoreManager.isTowerDefence || ScoreManager.isDeathMatch) {
          // In tower defence and deathmatch the high durability and disabled collider keep shots
          // from destroying the spawner.
          currentDurability = 10000; //so a  single shot won't destroy it
          GetComponent<Collider>().enabled = false;
        }

        if (!ScoreManager.isTowerDefence && !ScoreManager.isDungeon) {
          // Tower defence and dungeon modes do not run this timed loop.
          TRoutine.Start(this, CheckSpawn(), true);
        }

        Hide();
      }
    }

    internal void Hide() {
      for (int index = 0; index < transform.childCount; ++index) {
        transform.GetChild(index).gameObject.SetActive(false);
      }

      GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    ///   <para>Recolors the spawn block.</para>
    /// </summary>
    /// <param name="c">The color to recolor it.</param>
    private void SetColor(Color c) {
        //There are now multiple renderers in the prefab and we need to color them all.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer mr in renderers)
            mr.materials[0].color = c;
    }

    private void SpawnAI() {
      if (prefabs == null || prefabs.Length == 0) return;
      string toSpawn = prefabs.SelectRandom().name;
      if (string.IsNullOrEmpty(toSpawn)) return;
      // On a PvP outpost where the local player is at tier 0, the first "_1" in the name becomes
      // "_0" to pick the easier prefab.
      if (GameStateManager.IsPvPOutpost && BackyardBrawlUtils.GetBackyardBrawlOutpostTier(PlayerCharacter.localInstance) == 0) {
        // PVP Carousel (Easy Training Grounds)
        toSpawn = toSpawn.Replace("_1", "_0");
      }
      // The spawn uses the block position with no vertical offset.
      AIManager.Spawn(toSpawn, transform.position);
    }

    private IEnumerator CheckSpawn() {
      for (;;) {
        // The wait is 8 times a factor from 0.75 to 1.375, so spawns come every 6 to 11 seconds,
        // on the master client only.
        float time = spawnRate * Random.Range(.75f, 1.375f);
        yield return new WaitForSeconds(time);
        if (GameStateManager.isStateDestruction) {
          if (PhotonNetwork.IsMasterClient) {
            SpawnAI();
          }
        }
      }
      // ReSharper disable once IteratorNeverReturns
    }
  }
