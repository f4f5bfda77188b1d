/*
 * Shows a window with top and bottom text that can be moved under another transform and later
 * returned. The first show, move or hide stores its original parent and sibling index. ResetParent
 * restores those, and Hide always does. Showing pushes it as a multi-window and hiding pops it,
 * passing whether the inventory is open. A show while the reward manager is active hides the
 * window instead.
 */
namespace MiniGame
{
	using System;

	using Daldatec;

	using TMPro;

	using UnityEngine;
	using UnityEngine.Events;

	sealed class GenericNotificationManager : SingleWindow<GenericNotificationManager>
	{
		#region Statics

		public static bool IsActive => SingleWindow<GenericNotificationManager>.instance != null && SingleWindow<GenericNotificationManager>.instance.IsOpen;

		#endregion

		#region Methods

		Transform cachedParentTransform;
		int cachedSiblingIndex;

		#region Private

		void CacheParent()
		{
			// Only the first call records the parent, so a later call made while the window sits
			// under a temporary parent does not overwrite the original.
			if (cachedParentTransform == null)
			{
				cachedParentTransform = transform.parent;
				cachedSiblingIndex = transform.GetSiblingIndex();
			}
		}


		void UpdateParent(Transform newParent, int siblingIndex)
		{
			transform.SetParent(newParent);
			transform.SetSiblingIndex(siblingIndex);
		}


		void ResetParent()
		{
			CacheParent();

			transform.SetParent(cachedParentTransform);
			transform.SetSiblingIndex(cachedSiblingIndex);
		}

		#endregion

		#region Internal

		public void Show(string topString, string bottomString)
		{
			CacheParent();

			// assumes it's already showing
			if (!InventoryManager.InventoryIsOpen) ResetParent();

            // A reward view takes priority, so the notification closes instead of opening.
            if (GenericRewardManager.IsActive)
            {
                Hide();
                return;
            }

			PushAsMultiWindow(InventoryManager.InventoryIsOpen);

			_components.topText.SetText(topString);
			_components.bottomText.SetText(bottomString);
		}


		public void ShowAndSetParent(string topString, string bottomString, Transform newParent, int siblingIndex)
		{
			// Returns to the original parent first so the cache holds it. Show then restores that
			// parent again unless the inventory is open, so the new parent is kept only while the
			// inventory is open.
			ResetParent();

			UpdateParent(newParent, siblingIndex);

			Show(topString, bottomString);
		}


		public void Hide()
		{
			// Hiding always returns the window to its original place before popping.
			ResetParent();
			
			PopAsMultiWindow(InventoryManager.InventoryIsOpen);
		}

		#endregion

		#region UIEvent

		public void UE_Exit() => Hide();


		public void UE_ExitViaBackground() => Hide();

		#endregion

		#endregion

		#region Datatypes

		#region Nested

		[Serializable]
		class Components
		{
			#region Statics

			#region Inspector

			[SerializeField]
			internal GameObject container;
			[SerializeField]
			internal GameObject button;

			[SerializeField]
			internal TextMeshProUGUI topText;
			[SerializeField]
			internal TextMeshProUGUI bottomText;

			#endregion

			#endregion
		}

		#endregion

		#endregion

		#region Properties

		#region Serialized

		#region Components

		[SerializeField]
		Components _components = null;

		#endregion

		#endregion

		#endregion
	}
}
