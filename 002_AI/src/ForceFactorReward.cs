/*
 * Draws one reward entry from ForceFactorRewardData. The icon and description are always set. A
 * tinted count badge appears only when itemCount is above zero; otherwise the icon is resized to a
 * square of nonItemSizeOverride.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForceFactorReward : MonoBehaviour
{
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal GameObject countContainer;
            
        [SerializeField] internal Image iconImage;
        [SerializeField] internal Image countBackgroundImage;
        [SerializeField] internal TextMeshProUGUI descriptionText;
        [SerializeField] internal TextMeshProUGUI countText;
    }
    
    [System.Serializable]
    private class Data
    {
        [SerializeField] internal float nonItemSizeOverride;
    }

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;
    
    internal void Populate(ForceFactorRewardData.Level.Reward reward)
    {
        _components.iconImage.sprite = reward.icon;
        _components.descriptionText.text = reward.description;
        // A count of 0 or below hides the badge.
        bool hasItem = reward.itemCount > 0;
        _components.countContainer.SetActive(hasItem);
        if (hasItem)
        {
            _components.iconImage.color = reward.itemColor;
            _components.countText.text = reward.itemCount.ToString();
            _components.countBackgroundImage.color = reward.itemColor;
        }
        else
        {
            // Sets width and height to the same value, so 64 gives a 64 by 64 icon. In this branch
            // the icon keeps whatever color it already has.
            _components.iconImage.transform.GetComponent<RectTransform>().sizeDelta = Vector2.one * _data.nonItemSizeOverride;
        }
    }
}
