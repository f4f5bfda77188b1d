/*
 * Admin tab with three gizmo cheat toggles and a list of race-challenge maps. Initialize registers
 * the toggles under startup action keys. It then starts a coroutine that waits for login and sends
 * one arena search, whose response SelfPopulate turns into one GizmoAdminToolChallengeMap row per
 * record under mapContainer. Each toggle keeps its on/off state only in the active state of its
 * indicator object and copies that state into a gameplay flag.
 */
namespace Trackmania.Admin
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Networking;
	using EvviNex.TRoutines;

	public class GizmosAdminTool : MonoBehaviour
	{
		[System.Serializable]
		private class Components
		{
			[SerializeField]
			internal GameObject toggleGizmoGas = default;
			[SerializeField]
			internal GameObject toggleGizmoDamage = default;
			[SerializeField]
			internal GameObject toggleGizmoCharge = default;
			[SerializeField]
			internal RectTransform mapContainer = default;
		}

		[System.Serializable]
		private class Data
		{
			[SerializeField]
			internal Color activeColor = default;
			[SerializeField]
			internal Color inactiveColor = default;
			/// <summary>
			/// Set when the search response arrives, even if it lists no arenas.
			/// </summary>
			internal bool mapsPopulated = default;
		}

		[System.Serializable]
		private class Prefabs
		{
			[SerializeField]
			internal GizmoAdminToolChallengeMap gizmoAdminToolChallengeMap = default;
		}

		[SerializeField]
		private Components _components = default;
		[SerializeField]
		private Data _data = default;
		[SerializeField]
		private Prefabs _prefabs = default;

		internal void Initialize ()
		{
			InitializeToggles();
			TRoutine.Start( GetChallengeArenaMaps(), true );
		}
		private IEnumerator GetChallengeArenaMaps ()
		{
			// Checks once per frame, so the search is only built after LoginManager reports a
			// login.
			while( !LoginManager.isLoggedIn )
				yield return null;
			// The filter covers only the first page of published maps that carry any of the easy,
			// medium or hard race-challenge tags, in alphanumeric order, with no search text.
			u.Server.PostSearchArena( new SearchArenasData()
			{
				Page = 1,
				Tags = new string[] { "race_challenge_easy", "race_challenge_medium", "race_challenge_hard", },
				SortOrder = "alphanumeric",
				Status = "published",
				TimePeriod = "allTimeFilterString",
				SearchString = string.Empty
			}, SelfPopulate );
		}
		private void SelfPopulate (LevelPostResponse levelPostResponse)
		{
			_data.mapsPopulated = true;
			foreach( LevelRecord levelRecord in levelPostResponse.arenas )
				CreateMap( levelRecord );
		}
		private GizmoAdminToolChallengeMap CreateMap (LevelRecord levelRecord)
		{
			// The prefab copy is parented to mapContainer without keeping its world position, so
			// the container's layout decides where it goes.
			GizmoAdminToolChallengeMap map = UnityEngine.Object.Instantiate( _prefabs.gizmoAdminToolChallengeMap.gameObject, _components.mapContainer, false ).GetComponent<GizmoAdminToolChallengeMap>();
			map.Populate( levelRecord );
			return map;
		}
		private void InitializeToggles ()
		{
			AdminTool.RegisterProspectStartupAction( StartupAdminAction.gizmosInfiniteGas, UE_ToggleGas );
			AdminTool.RegisterProspectStartupAction( StartupAdminAction.gizmosInvulnerable, UE_ToggleDamage );
			AdminTool.RegisterProspectStartupAction( StartupAdminAction.gizmosSkipDeployCharge, UE_ToggleCharge );
		}

		public void UE_ToggleGas ()
		{
			// Gas is the one toggle that writes the inverse: an active indicator means infinite
			// gas, so allowFuelDrain becomes false. Damage and charge copy the indicator state
			// directly.
			bool active = !_components.toggleGizmoGas.activeSelf;
			_components.toggleGizmoGas.SetActive( active );
			u.Gizmo.allowFuelDrain = !active;
		}
		public void UE_ToggleDamage ()
		{
			bool active = !_components.toggleGizmoDamage.activeSelf;
			_components.toggleGizmoDamage.SetActive( active );
			u.Gizmo.infiniteHealth = active;
		}
		public void UE_ToggleCharge ()
		{
			bool active = !_components.toggleGizmoCharge.activeSelf;
			_components.toggleGizmoCharge.SetActive( active );
			PlayerOrAi.skipGizmoCharge = active;
		}
	}
}
