/*
 * Lists the rewards tied to one level. Populate removes the previous reward rows, looks up the
 * level in the reward data asset, and instantiates one ForceFactorReward prefab per reward into
 * the container. It keeps its own list of the rows it creates so the next Populate can remove
 * them. A level with no data hides the whole module.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForceFactorRewardModule : MonoBehaviour
{
    #region Public Methods

    internal void Populate(int level)
    {
        Clear();

        ForceFactorRewardData.Level levelData = _forceFactorRewardData.GetLevelData(level);

        // The module is only ever hidden here and Populate never reactivates it, so showing it
        // again for a later level is up to the caller.
        if (levelData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        foreach (ForceFactorRewardData.Level.Reward reward in levelData.rewards)
        {
            ForceFactorReward forceFactorReward = CreateReward(_components.rewardContainer);

            forceFactorReward.Populate(reward);
        }
    }

    #endregion

    #region Serialized Fields

    [SerializeField] private ForceFactorRewardData _forceFactorRewardData;
    [SerializeField] private Components _components;
    [SerializeField] private Prefabs _prefabs;

    #endregion

    [System.Serializable]
    private class Components
    {
        #region Serialized Fields

        [SerializeField] internal RectTransform rewardContainer;

        #endregion

        #region Fields

        internal List<ForceFactorReward> forceFactorRewards = new List<ForceFactorReward>();

        #endregion
    }

    [System.Serializable]
    class Prefabs
    {
        #region Serialized Fields

        [SerializeField] internal ForceFactorReward forceFactorReward;

        #endregion
    }

    #region Methods: Private

    /// <summary>
    /// Instantiating with false keeps the prefab's local layout under the container; the row is
    /// recorded so Clear can remove it.
    /// </summary>
    private ForceFactorReward CreateReward(Transform container)
    {
        ForceFactorReward forceFactorReward = Object.Instantiate(_prefabs.forceFactorReward.gameObject, container, false).GetComponent<ForceFactorReward>();

        _components.forceFactorRewards.Add(forceFactorReward);

        return forceFactorReward;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, while the list is emptied now, so Populate's
    /// new rows are tracked on their own.
    /// </summary>
    private void Clear()
    {
        foreach (ForceFactorReward forceFactorReward in _components.forceFactorRewards)
        {
            Destroy(forceFactorReward.gameObject);
        }

        _components.forceFactorRewards.Clear();
    }

    #endregion
}
