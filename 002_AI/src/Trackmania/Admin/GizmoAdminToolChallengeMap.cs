/*
 * One row in the admin tool's challenge map list. Populate has to run first: it stores the map
 * record and shows its title. UE_Play later reads that record to switch the score mode and network
 * start mode to race challenge, load the level by title and id, turn on default ghost recording
 * and pop the admin tool.
 */
namespace Trackmania.Admin
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Networking;
	using EvviNex.TRoutines;

	public class GizmoAdminToolChallengeMap : MonoBehaviour
	{
		[System.Serializable]
		private class Components
		{
			[SerializeField]
			internal TMPro.TextMeshProUGUI nameText = default;
			[SerializeField]
			internal UnityEngine.UI.Image preview = default;
		}

		private class Data
		{
			internal LevelRecord levelRecord = default;
		}

		[SerializeField]
		private Components _components = default;
		private Data _data = new Data();

		internal void Populate (LevelRecord levelRecord)
		{
			_data.levelRecord = levelRecord;
			_components.nameText.text = levelRecord.title;
		}
		private IEnumerator DownloadPreview (string url)
		{
			// A URL that does not parse as absolute is logged, and the coroutine ends before any
			// request is made.
			if( !System.Uri.TryCreate( url, System.UriKind.Absolute, out System.Uri uri ) )
			{
				Debug.LogError( "SearchingAdminUserMap::DownloadPreview -- invalid URL: " + url );
				yield break;
			}
			UnityWebRequest www = UnityWebRequestTexture.GetTexture( uri, true );
			yield return www.SendWebRequest();
			if( www.isNetworkError || www.isHttpError )
			{
				Debug.LogError( www.error );
			}
			else
			{
				Texture2D data = ((DownloadHandlerTexture)www.downloadHandler).texture;
				if( data != null )
					_components.preview.sprite = UnityEngine.Sprite.Create( data, new Rect( 0, 0, data.width, data.height ), Vector2.zero );
			}
		}

		public void UE_Play ()
		{
			ScoreManager.gameMode = GameMode.raceChallenge;
			NetworkManager.SetStartMode( StartMode.raceChallenge );
			// The record is still null here unless Populate was called on this row.
			GameStateManager.instance.LoadRaceChallengeLevelFromCommons( new LevelId( _data.levelRecord.title, _data.levelRecord.id ) );
			MiniGame.ChallengeRace.instance.RecordDefaultGhost = true;
			AdminTool.instance.Pop();
		}
	}
}
