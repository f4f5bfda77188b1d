/*
 * Steps through a reward ceremony. Show stores parallel sprite and count arrays, resets the index
 * and raises onShowScreen. Each UE_Step call then shows the next reward until the sprites run out,
 * and then raises onComplete.
 */
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class QuestClaimView : MonoBehaviour
{
    [SerializeField] private Components _components;
    [SerializeField] private Events      _events;
    [SerializeField] private Data        _data;

    internal void Show(Sprite[] sprites,
                       int[]    counts)
    {
        gameObject.SetActive(true);
        _data.sprites             = sprites;
        _data.counts              = counts;
        _data.selectedSpriteIndex = 0;
        _events.onShowScreen.Invoke();
    }

    /// <summary>
    /// With two sprites, the first call shows index 0, the second index 1, and the third raises
    /// onComplete. counts must have at least as many entries as sprites.
    /// </summary>
    public void UE_Step()
    {
        if(_data.selectedSpriteIndex >= _data.sprites.Length)
        {
            _events.onComplete.Invoke();
            return;
        }
        // onShowReward is raised before the image and text change.
        _events.onShowReward.Invoke();
        _components.rewardImage.sprite = _data.sprites[_data.selectedSpriteIndex];
        _components.text.text = _data.counts[_data.selectedSpriteIndex]
                                     .ToString();
        _data.selectedSpriteIndex++;
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal Image           rewardImage;
        [SerializeField] internal TextMeshProUGUI text;
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onShowScreen;
        [SerializeField] internal UnityEvent onShowReward;
        [SerializeField] internal UnityEvent onComplete;
    }

    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// These fields are internal without SerializeField, so Unity does not save them; they hold
        /// only runtime state.
        /// </summary>
        internal Sprite[] sprites;
        internal int[]    counts;
        internal int      selectedSpriteIndex;
    }
}
