/*
 * Fills one reward tile on the level-up screen with an icon and a count, and gives it a randomly
 * chosen background and matching border.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class LevelUpScreenReward : MonoBehaviour
{
    [SerializeField] private Components _components;

    [SerializeField] private Data _data;

    internal void Populate(Sprite sprite, int count)
    {
        _components.rewardImage.sprite = sprite;
        _components.countLabel.text = count.ToString();
        
        RandomizeBackground();
    }

    private void RandomizeBackground()
    {
        // Integer Random.Range excludes the upper bound, so the index fits the background array.
        // The same index picks the border, so the arrays are paired by position; the border array
        // needs at least as many entries, and both need at least one.
        var randIndex = Random.Range(0, _data.randomBackgroundSprites.Length);
        _components.backgroundImage.sprite = _data.randomBackgroundSprites[randIndex];
        _components.borderImage.sprite = _data.randomBorderSprites[randIndex];
    }
    
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal Image rewardImage;
        [SerializeField] internal TextMeshProUGUI countLabel;
        [SerializeField] internal Image backgroundImage;
        [SerializeField] internal Image borderImage;
    }

    [System.Serializable]
    private class Data
    {
        [SerializeField] internal Sprite[] randomBackgroundSprites;
        [SerializeField] internal Sprite[] randomBorderSprites;
    }
}
