/*
 * Shows one reward as an icon sprite and a text label, which Populate sets together.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a quest Reward
/// </summary>
public class QuestViewQuestReward : MonoBehaviour
{
    [SerializeField] private Components _components;

    internal void Populate(Sprite sprite, string text)
    {
        _components.image.sprite = sprite;
        _components.text.text = text;
    }

    [Serializable]
    private class Components
    {
        [SerializeField] internal Image            image;
        [SerializeField] internal TextMeshProUGUI  text;
    }
}
