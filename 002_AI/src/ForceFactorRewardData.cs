/*
 * Asset holding reward lists per level. GetLevelData returns the first entry whose level equals
 * the given value, or null when none matches.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ForceFactorRewardData", menuName = "UGenData/Other/ForceFactorRewardData", order = 1)]
public class ForceFactorRewardData : ScriptableObject
{
    [System.Serializable]
    public class Level
    {
        [SerializeField] internal int level;
        [SerializeField] public List<Reward> rewards;
        
        [System.Serializable]
        public class Reward
        {
            [SerializeField] internal int itemCount;
            [SerializeField] internal string description;
            [SerializeField] internal Sprite icon;
            /// <summary>
            /// New rewards default to cyan, which tints the icon and badge when itemCount is above
            /// zero.
            /// </summary>
            [SerializeField] internal Color itemColor = Color.cyan;
        }
    }
    
    [SerializeField] private List<Level> _levelRewards;

    internal Level GetLevelData(int value)
    {
        return _levelRewards.Find(l => l.level == value);
    }
}
