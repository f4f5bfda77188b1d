/*
 * Asset describing one trophy type: its text keys, metric name, accolade sprite and the game modes
 * in which it may be awarded.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using EvviNex;
using System.Linq;

[CreateAssetMenu(fileName = "TrophyData", menuName = "BellaRenData/Objects/TrophyData", order = 4)]
public class TrophyData : UGenBaseScriptableObject<TrophyType>
{
    [SerializeField] private string alternateTextName = string.Empty;
    [SerializeField] private string trophyIdText = string.Empty;
    [SerializeField] private string metricName = string.Empty;
    [SerializeField] private Sprite accoladeSprite = null;
    [SerializeField] private List<GameMode> gameModesAllowed = null;
    
    public string AlternateTextName => alternateTextName;
    public string TrophyIdText => trophyIdText;
    public string MetricName => metricName;
    public Sprite AccoladeSprite => accoladeSprite;
    
    public GameMode[] GameModesAllowed => gameModesAllowed.ToArray();
    
    /// <summary>
    /// A null list allows every mode; otherwise the entries equal to gameMode are collected and the
    /// result is IsGreaterThanZero for that array.
    /// </summary>
    public bool GameModeAllowed(GameMode gameMode)
    {
        return gameModesAllowed == null || gameModesAllowed.Where(mode => mode == gameMode).ToArray().IsGreaterThanZero();
    }
    
    public TrophyData(string debug, TrophyType defaultType) : base(debug, defaultType)
    {
    }

    /// <summary>
    /// Inspector button that rebuilds the list without repeated modes, keeping the first occurrence
    /// of each in its original order.
    /// </summary>
    [Button("Remove GameMode Duplicates")]
    void RemovedDuplicatesInEditor()
    {
        gameModesAllowed = gameModesAllowed.Distinct().ToList();
    }
}
