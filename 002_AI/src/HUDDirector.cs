/*
 * Shows one configured HUD slide at a time and sets the navigation panel from the chosen slide's
 * showNavPanel flag. Awake starts with everything hidden.
 */
using UnityEngine;
using static LoadoutManager;

internal sealed class HUDDirector : SingleMonoBehaviour<HUDDirector>
{
	[System.Serializable]
	class Components
	{
		[SerializeField]
		internal GameObject navigationPanelContainer;
	}

	[System.Serializable]
	class SlideByEnum
	{
		[SerializeField]
		internal HUDDirectorSlide slideType;
		[SerializeField]
		internal GameObject slideContainer;
		[SerializeField]
		internal bool showNavPanel;
	}

	[SerializeField]
	private Components _components;
	[SerializeField]
	private SlideByEnum[] slidesByEnum;

	protected override void Awake()
	{
		base.Awake();

		HideAll();
	}

	/// <summary>
	/// If no entry matches, every slide is hidden and the panel stays off. If several entries share
	/// the type, all of them show and the last one's flag decides the panel.
	/// </summary>
	internal void Show(HUDDirectorSlide hUDDirectorSlide)
	{
		bool showNavPanel = false;

		foreach (SlideByEnum slideByEnum in slidesByEnum)
		{
			bool state = slideByEnum.slideType == hUDDirectorSlide;

			slideByEnum.slideContainer.SetActive(state);

			if (state)
			{
				showNavPanel = slideByEnum.showNavPanel;
			}
		}

		_components.navigationPanelContainer.SetActive(showNavPanel);
	}

	internal void HideAll()
	{
		//	Navigation
		_components.navigationPanelContainer.SetActive(false);

		foreach (SlideByEnum slideByEnum in slidesByEnum)
		{
			slideByEnum.slideContainer.SetActive(false);
		}
	}
}
