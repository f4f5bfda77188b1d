/*
 * Marks a UI element as new or not for an alert id whose state NewAlertManager persists. SetState
 * records the state, shows or hides the marker objects and fires one of two inspector events.
 * ShowIfNew only reads the stored state and toggles the markers. Destroying the element forces a
 * save of the stored alerts.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using EvviNex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class NewAlertElement : UIBehaviour
{
	[SerializeField]
	protected GameObject[] objectsToToggleOn;
	[SerializeField]
	protected UnityEvent onNewAlertIsOnEvent;
	[SerializeField]
	protected UnityEvent onNewAlertIsOffEvent;
	[ReadOnly]
	public string LookupId = "";

	private NewAlertState newAlertState;
	private List<CanvasGroup> objectCanvasGroupList = new List<CanvasGroup> ();


	//
	// Public Methods
	//
	public void EnableObjectsToToggleOn (bool isOn)
	{
		// When any marker carries a CanvasGroup, only those markers are faded through alpha and
		// markers without one are left alone. Otherwise every non-null marker is activated or
		// deactivated.
		if (objectCanvasGroupList.Count > 0)
		{
			for (int i = 0; i < objectCanvasGroupList.Count; i++)
			{
				CanvasHider.SetAlpha (objectCanvasGroupList [i], isOn);
			}
		}
		else
		{
			objectsToToggleOn.ForEach (obj =>
			{
				if (obj != null)
					obj.SetActive (isOn);
			});
		}
	}

	void SendToggleEvent (NewAlertState alertState)
	{
		if (alertState == NewAlertState.New)
		{
			onNewAlertIsOnEvent?.Invoke ();
		}
		else
		{
			onNewAlertIsOffEvent?.Invoke ();
		}
	}

	public void SetState (string lookupId, NewAlertState newAlertState, string prefix = "")
	{
		LookupId = lookupId;

		this.newAlertState = newAlertState;

		NewAlertManager.SetState (lookupId, newAlertState);

		EnableObjectsToToggleOn (newAlertState == NewAlertState.New);
		SendToggleEvent (newAlertState);
	}

	public NewAlertState GetState (string lookupId)
	{
		// Reading also records the id, and the manager registers an unknown id as Unvisited.
		LookupId = lookupId;
		return NewAlertManager.GetState(lookupId);
	}

	public void ShowIfNew (string lookupId)
	{
		EnableObjectsToToggleOn (GetState (lookupId) == NewAlertState.New);
	}

	//
	// Messages
	//

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		//save
		NewAlertManager.ForceSave ();
	}

	protected override void Awake ()
	{
		base.Awake ();

		// The list is built once here, so markers added to the array later are not picked up.
		objectCanvasGroupList = new List<CanvasGroup> ();

		for (int i = 0; i < objectsToToggleOn.Length; i++)
		{
			if (objectsToToggleOn [i])
			{
				CanvasGroup canvasGroup = objectsToToggleOn [i].GetComponent<CanvasGroup> ();
				if (canvasGroup)
				{
					objectCanvasGroupList.Add (canvasGroup);
				}
			}
		}
	}
}
