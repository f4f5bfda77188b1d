using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using EvviNex.TRoutines;
using UnityEngine;

/// <summary>
/// This class handles spawning baddies for specific spawn blocks placed by the map designers.
/// This script should be attached to the spawn block.
/// </summary>
public class SpawnGauntletVoxel : VoxelData {
    public GameObject[] prefabs;

    private readonly List<GameObject> spawned = new List<GameObject>();
    public int     maxSpawned = 4;
    private const  float spawnRate = 8f;

    /// <summary>
    /// Each entry into destruction mode starts another CheckSpawn loop, and none of them is stopped
    /// here.
    /// </summary>
    public override void ModeChanged(GameState priorState) {
      base.ModeChanged(priorState);
      if (GameStateManager.isStateDestruction) {
        StartCoroutine(CheckSpawn());
      }
    }

    private IEnumerator CheckSpawn() {
      for (;;) {
        // The wait is 8 times a factor from 0.75 to 1.375, so spawns come every 6 to 11 seconds.
        float time = spawnRate * Random.Range(0.75f, 1.375f);
        yield return new WaitForSeconds(time);
        if (GameStateManager.isStateDestruction) {
          // Only the master client spawns, so each enemy is created once across the network.
          if (PhotonNetwork.IsMasterClient) {
            //Clean up any baddies that have been defeated.
            int i = spawned.Count;
            // Walking backward keeps RemoveAt from shifting entries that have not been checked
            // yet.
            while (--i >= 0) {
              GameObject o = spawned[i];
              if (o == null || !o.activeInHierarchy) spawned.RemoveAt(i);
            }

            // The cap counts only live, active spawned enemies, so defeated ones free a slot.
            if (spawned.Count < maxSpawned) {
              if (prefabs.Length > 0) {
                var baddie = PhotonNetwork.Instantiate(prefabs.SelectRandom().name,
                  transform.position + Vector3.up * 2f, Quaternion.identity);
                spawned.Add(baddie);
                var ai = baddie.GetComponent<AiWander>();
              }
            }
          }
        }
      }
      // ReSharper disable once IteratorNeverReturns
    }
  }
