/*
 * Loot blocks are grouped so that only a limited number of them are shown at once; currently only
 * the FindersFalls group exists. Outside construction, each registered block starts hidden in the
 * group's inactive list. The first registration schedules a delayed pass that reveals up to
 * activeCount blocks chosen at random. When a shown block is collected, another hidden block is
 * revealed in its place, and the collected one is hidden and returned to the pool. Unregister
 * drops a block from both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvviNex;

internal sealed class RandomLootGroupManager : SingleMonoBehaviour<RandomLootGroupManager>
{
    private RandomLootGroupManager.GroupData _findersFallsGroupData = new RandomLootGroupManager.GroupData();

    internal void Register(LootVoxelData lootVoxelData)
    {
        if ((GameStateManager.isStateConstruction))
            return;

        if (lootVoxelData.randomLootGroup == RandomLootGroup.None)
            return;

        if (lootVoxelData.randomLootGroup == RandomLootGroup.FindersFalls)
        {
            _findersFallsGroupData.inactive.Add(lootVoxelData);
            SetActive(lootVoxelData, false);
            // Only the first block added to an empty pool schedules processing; later
            // registrations in the same wait simply join the pool.
            if (_findersFallsGroupData.inactive.Count == 1)
                StartCoroutine(DelayProccessGroup(RandomLootGroup.FindersFalls));
        }
	}

    internal void Unregister(LootVoxelData lootVoxelData)
    {
        if (lootVoxelData.randomLootGroup == RandomLootGroup.None)
            return;

        RandomLootGroupManager.GroupData groupData = this.GetGroup(lootVoxelData.randomLootGroup);
        if (groupData == null)
            return;

        groupData.active.Remove(lootVoxelData);

        // The block is removed from both lists, since it could be in either.
        groupData.inactive.Remove(lootVoxelData);
    }

    IEnumerator DelayProccessGroup(RandomLootGroup randomLootGroup)
    {
        // In a Unity coroutine, a plain value makes it resume on the next frame, which gives other
        // blocks enabled in the same frame time to register first.
        yield return 3;

        RandomLootGroupManager.GroupData groupData = GetGroup(randomLootGroup);

        RandomizeInitial(groupData);
    }

    internal void Collected(LootVoxelData lootVoxelData)
    {
        RandomLootGroupManager.GroupData groupData = this.GetGroup(lootVoxelData.randomLootGroup);

        groupData.active.Remove(lootVoxelData);

        // The replacement is drawn before the collected block goes back into the pool, so the same
        // block cannot be picked right away.
        RandomizeReplacer(groupData);

        groupData.inactive.Add(lootVoxelData);
        SetActive(lootVoxelData, false);
    }

    private void RandomizeInitial(RandomLootGroupManager.GroupData groupData)
    {

        // This counts the free slots; for example, activeCount 30 with 5 already active leaves 25.
        int slots = groupData.activeCount - groupData.active.Count;
        if (slots <= 0)
            return;

        // If there are no more blocks than free active slots, all of them become active.
        if (groupData.inactive.Count <= slots)
        {
            for (int i = 0; i < groupData.inactive.Count; i++)
            {
                LootVoxelData lootVoxelData = groupData.inactive[i];
                groupData.active.Add(lootVoxelData);
                this.SetActive(lootVoxelData, true);
            }
            groupData.inactive.Clear();
        }
        else
        {
            // Example: 40 hidden blocks and 30 free slots give 30 distinct indices out of 0–39.
            List<int> chosenIndices = new List<int>();
            // Distinct random indices are drawn until all free slots are filled; this ends
            // because inactive holds more blocks than free slots here.
            do
            {
                int index = UnityEngine.Random.Range(0, groupData.inactive.Count);
                if (!chosenIndices.Contains(index))
                {
                    chosenIndices.Add(index);
                }
            }
            while (chosenIndices.Count < slots);

            for (int j = 0; j < chosenIndices.Count; j++)
            {
                LootVoxelData chosen = groupData.inactive[chosenIndices[j]];
                groupData.active.Add(chosen);
                this.SetActive(chosen, true);
            }

            // Chosen blocks are removed from inactive only after they have all been read, because
            // removing them during the index loop would shift the remaining indices.
            for (int k = 0; k < groupData.active.Count; k++)
            {
                LootVoxelData activeVoxel = groupData.active[k];
                groupData.inactive.Remove(activeVoxel);
            }
        }
    }

    private void RandomizeReplacer(RandomLootGroupManager.GroupData groupData)
    {
        if (groupData.inactive.Count == 0) return;

        int index = UnityEngine.Random.Range(0, groupData.inactive.Count);
        LootVoxelData lootVoxelData = groupData.inactive[index];
        groupData.inactive.Remove(lootVoxelData);
        groupData.active.Add(lootVoxelData);
        this.SetActive(lootVoxelData, true);
    }

    private void SetActive(LootVoxelData lootVoxelData, bool value)
    {
        lootVoxelData.gameObject.SetActive(value);
    }

    private RandomLootGroupManager.GroupData GetGroup(RandomLootGroup randomLootGroup)
    {
        if (randomLootGroup == RandomLootGroup.FindersFalls)
        {
            return this._findersFallsGroupData;
        }
        return null;
    }

    private class GroupData
    {
        internal float randomizedTime;
        /// <summary>
        /// The maximum number of blocks shown at once in the group.
        /// </summary>
        internal int activeCount = 30;
        internal List<LootVoxelData> inactive = new List<LootVoxelData>();
        internal List<LootVoxelData> active = new List<LootVoxelData>();
    }
}
