/*
 * Builds the view of one calendar day and its reward entries. LoginCalendarItem.Populate creates
 * one entry per item of the day's package, with plus signs between them, and merges in the ad
 * bonus package. A bonus item that matches a base icon only changes that entry's stored bonus
 * text, while a new bonus item is created hidden. BonusClaimed later reveals the hidden objects
 * and switches the base entries to their bonus text.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

internal class LoginCalendarItem : MonoBehaviour
{
	[System.Serializable]
	private class Components
	{
		[SerializeField] internal GameObject     hidddenContainer;
		[SerializeField] internal GameObject     rewardContainer;
		[SerializeField] internal GameObject     selection;
		[SerializeField] internal CanvasGroup    rewardContainerCanvasGroup;
		/// <summary>
		/// Filled by Populate: bonusRewards holds the hidden bonus-only objects, and baseRewards
		/// holds the entries that can show bonus totals.
		/// </summary>
		internal                  List<GameObject>             bonusRewards = new List<GameObject>();
		internal                  List<LoginCalendarItemReward> baseRewards = new List<LoginCalendarItemReward>();
	}

	[System.Serializable]
	private class Prefabs
	{
		[SerializeField] internal LoginCalendarItemReward rewardItem;
		[SerializeField] internal GameObject              plus;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField] internal UnityEvent  onSelected;
		[SerializeField] internal UnityEvent  onClaimed;
		[SerializeField] internal UnityEvent  onShowReward;
	}

	[SerializeField] private Components         _components;
	[SerializeField] private Prefabs            _prefabs;
	[SerializeField] private Events             _events;

	internal void Populate(SkuRecord skuRecord, ItemPackageRecord itemPackageRecord, bool show, bool claim)
	{
		// show means the day has been reached and claim means it is today. Past days show the
		// reward container, while future days and today show the hidden one.
		this._components.rewardContainer .SetActive(show && !claim);
		this._components.hidddenContainer.SetActive(!show  ||  claim);
		if (show)
		{
			this._components.selection.SetActive(claim);

			if (claim)
			{
				this._events.onSelected.Invoke();
			}

			// Today is drawn at full alpha, earlier days at half.
			this._components.rewardContainerCanvasGroup.alpha = (claim) ? 1f : 0.5f;

			var index =0;
			var iconsAndCounts = skuRecord.package.GetIconsAndCounts();
			foreach(var kvp in iconsAndCounts)
			{
				// Each call adds new children and removes none. The plus check leaves no separator
				// after the last base entry.
				var reward = this.CreateReward();
				this._components.baseRewards.Add(reward);
				reward.Populate($"{kvp.Value}", kvp.Key);

				if (index < iconsAndCounts.Count - 1)
				{
					this.CreatePlus();
				}
				index++;
			}

			var bonusIconsAndCounts = itemPackageRecord.GetIconsAndCounts();
 			index = 0;
			foreach(var kvp in bonusIconsAndCounts)
			{
				// Matching is by sprite reference. Every base entry with that sprite gets the
				// bonus.
				var matched = false;
				foreach(var loginCalendarItemReward in this._components.baseRewards)
				{
					if(loginCalendarItemReward.sprite == kvp.Key)
					{
						loginCalendarItemReward.PopulateBonus(kvp.Value);
						matched = true;
					}
				}
					if (!matched)
					{
						// The first unmatched bonus gets a hidden plus before it, to separate it
						// from the base entries. Base {A: 100} with bonus {B: 2} adds a hidden
						// plus and a hidden entry showing 2, with no trailing plus since B is the
						// last bonus item.
						if (index == 0)
						{
							var p = this.CreatePlus();
							p.SetActive(false);
							this._components.bonusRewards.Add(p);
						}

						var reward = this.CreateReward();
						this._components.bonusRewards.Add(reward.gameObject);
						reward.gameObject.SetActive(false);
						reward.Populate($"{kvp.Value}", kvp.Key);

						if (index < bonusIconsAndCounts.Count - 1)
						{
							var p = this.CreatePlus();
							p.SetActive(false);
							this._components.bonusRewards.Add(p);
						}
						index++;
					}
			}

		}
	}

	private LoginCalendarItemReward CreateReward()
	{
		var rewardObject = Object.Instantiate(this._prefabs.rewardItem.gameObject, this._components.rewardContainer.transform);
		return rewardObject.GetComponent<LoginCalendarItemReward>();
	}

	private GameObject CreatePlus()
	{
		return Object.Instantiate(this._prefabs.plus.gameObject, this._components.rewardContainer.transform);
	}

	internal void Claimed()
	{
		this._events.onClaimed.Invoke();
	}

	internal void BonusClaimed()
	{
		foreach (var bonus in this._components.bonusRewards)
		{
			bonus.SetActive(true);
		}

		// Entries that never got PopulateBonus keep their base text, because the bonus text starts
		// equal to it.
		foreach (var baseReward in this._components.baseRewards)
		{
			baseReward.ShowBonus();
		}

		this._events.onClaimed.Invoke();
	}

	internal void ShowReward()
	{
		this._events.onShowReward.Invoke();
	}
}

internal class LoginCalendarItemReward : MonoBehaviour
{
	[System.Serializable]
	private class Components
	{
		[SerializeField] internal TextMeshProUGUI labelText;
		[SerializeField] internal Image           image;
	}

	private class Data
	{
		internal string     baseText;
		internal string     bonusText;
		internal Sprite     sprite;
	}

	[SerializeField] private Components         _components;
	private                  Data               _data = new Data();
	internal                 Sprite             sprite => this._data.sprite;
	internal                 Sprite             bonus  => this._data.sprite;

	internal void Populate(string text, Sprite sprite)
	{
		this._data.baseText = text;
		// Bonus text starts as the base text, so ShowBonus leaves unmatched entries unchanged.
		this._data.bonusText = text;
		this._data.sprite = sprite;
		this._components.labelText.text = text;
		this._components.image.sprite = sprite;
	}

	internal void ShowBonus()
	{
		this._components.labelText.text = this._data.bonusText;
	}

	internal void PopulateBonus(int bonus)
	{
		// baseText must parse as an integer. The bonus is always added to the base, not to an
		// earlier bonus, so 100 with a bonus of 50 gives "150".
		var baseValue = int.Parse(this._data.baseText);
		this._data.bonusText = $"{baseValue + bonus}";
	}
}
