/*
 * Keeps a fixed pool of feed rows. Awake builds inactive rows into a stack, and each Register call
 * pops one, puts it at the top of the layout and the front of feedList, then starts its timed
 * expiry. Rows come back through RemoveFromKillfeed, which KillFeedElement.Terminate calls.
 * Register calls are dropped while the HUD is hidden or before the lobby, and when the feed is
 * full the oldest row is terminated first.
 */
using System.Collections.Generic;
using UnityEngine;

public class KillFeed : SingleMonoBehaviour<KillFeed>
{
	[SerializeField] private KillFeedElement killEntryPrefab;
	/// <summary>
	/// Overwritten on every new entry, to 2 in rampage and 3 otherwise; the serialized value only
	/// sizes the pool built by CreateEntries. With the default 4, the pool holds 4 rows but at most
	/// 3 show.
	/// </summary>
	[SerializeField] private int listSize = 4;
	[SerializeField] private float displayDuration = 3f;
	[SerializeField] private float transitionInTime = 0.15f;
	[SerializeField] private float transitionOutTime = 1.0f;
	[SerializeField] private Transform parentAnchor;
	/// <summary>
	/// itemList holds inactive pooled rows; feedList holds visible rows newest-first.
	/// </summary>
	private Stack<KillFeedElement> itemList = new Stack<KillFeedElement>();
	private List<KillFeedElement> feedList = new List<KillFeedElement>();

	public void ConfigureForDeathmatch()
	{
		listSize = 3;
	}

	public void ConfigureForRampage()
	{
		listSize = 2;
	}

	public void RegisterKill(int killerID, int victimID)
	{
        if( !RecordingTools.showHud || NetworkManager.isPreLobby ) {
            return;
        }

        KillFeedElement entry = InstantiateEntry();
		entry?.PopulateAsKill(killerID, victimID);
	}
	
	public void RegisterGizmoKill(int killerID, int victimID)
	{
        if( !RecordingTools.showHud || NetworkManager.isPreLobby ) {
            return;
        }

        KillFeedElement entry = InstantiateEntry();
		entry?.PopulateAsKill(killerID, victimID);
	}

	public void RegisterInfection(int killerID, int victimID)
	{
        if( !RecordingTools.showHud || NetworkManager.isPreLobby ) {
            return;
        }

        KillFeedElement entry = InstantiateEntry();
		entry?.PopulateAsInfection(killerID, victimID);
	}

	public void RegisterCTFPoint(int playerID, byte team)
	{
        if( !RecordingTools.showHud || NetworkManager.isPreLobby ) {
            return;
        }

        KillFeedElement entry = InstantiateEntry();
		entry?.PopulateAsCTFCapture(playerID, team);
	}

	public void RegisterQuirkballGoal(int playerID, byte team)
	{
        if( !RecordingTools.showHud || NetworkManager.isPreLobby ) {
            return;
        }

        KillFeedElement entry = InstantiateEntry();
		entry?.PopulateAsDaldatecBallScore(playerID, team);
	}

	public void RemoveFromKillfeed(KillFeedElement kfe)
	{
		feedList.Remove(kfe);
		itemList.Push(kfe);
		kfe.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		ResetFeed();
	}

	protected override void Awake()
	{
		base.Awake();

		Cleanup();
		CreateEntries();
	}

	private void ResetFeed()
	{
		// Each Terminate removes its row from feedList through RemoveFromKillfeed, which is what
		// shrinks the list and ends this loop.
		while( feedList.Count > 0 ) {
			feedList[feedList.Count - 1].Terminate();
		}
	}

	private void Cleanup()
	{
		for( int i = 0; i < itemList.Count; i++ ) {
			Destroy(itemList.Pop());
		}
		feedList.Clear();
	}

	private void CreateEntries()
	{
		for( int i = 0; i < listSize; i++ ) {
			var item = Instantiate(killEntryPrefab.gameObject);
			item.transform.SetParent(parentAnchor, false);
			item.SetActive(false);
			itemList.Push(item.GetComponent<KillFeedElement>());
		}
	}

	private KillFeedElement InstantiateEntry()
	{
		switch( ScoreManager.isRampage ) {
			case true: ConfigureForRampage(); break;
			default: ConfigureForDeathmatch(); break;
		}

		// Newest rows go in at index 0, so with listSize 3 and three rows showing, index 2 is the
		// oldest and is recycled.
		if( feedList.Count >= listSize ) {
			feedList[listSize - 1].Terminate();
		}
		
		// An empty pool returns null, and callers use ?. so that event is simply not shown.
		if( itemList.Count > 0 ) {
			KillFeedElement item = itemList.Pop();
			// First sibling puts the newest row at the top of the layout, matching its index 0 in
			// feedList.
			item.transform.SetAsFirstSibling();
			item.gameObject.SetActive(true);

			// Alpha is restored because a recycled row was faded to 0 by TransitionOut.
			CanvasHider.SetAlpha1(item.GetComponent<CanvasGroup>());
			item.SetExpiration(displayDuration, transitionOutTime);
			item.TransitionIn(transitionInTime);

			feedList.Insert(0, item);
			return item;
		}
		return null;
	}
}
