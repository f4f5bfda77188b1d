/*
 * One row of the blocked-users list: Populate stores the user id and shows the name, and the
 * unblock button passes that id to the privacy manager and then destroys the row.
 */
using TMPro;

using UnityEngine;

namespace UI.Systems.Social.Privacy
{
	internal sealed class BlockedUserListItem : MonoBehaviour
	{
		[System.Serializable]
		private struct Components
		{
			[SerializeField] internal TextMeshProUGUI usernameText;
		}

		private struct Dynamics
		{
			internal int userId;
		}

		[SerializeField] private Components _components;

		private Dynamics _dynamics;

		public void Populate(int userId, string name)
		{
			_dynamics.userId = userId;
			_components.usernameText.text = name;
		}

		public void UE_Unblock()
		{
			SingleWindow<PrivacyManager>.instance.Unblock(_dynamics.userId);
			Destroy(gameObject);
		}
	}
}
