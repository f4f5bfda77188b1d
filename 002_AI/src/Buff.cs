/*
 * A pickup that sits in the static all list while enabled and destroys itself 30 seconds after
 * Awake, or at once when CmdCollected is called. In the enum, invalid equals count, which is 8.
 */
using System.Collections.Generic;
using UnityEngine;
using Daldatec.DataOld;

public class Buff : MonoBehaviour
{

	public enum Type : int
	{
		shield = 0,
		bfg = 1,
		extraLife = 2,
		invulnerability = 3,
		reload = 4,
		invisibility = 5,
		speed = 6,
		armYourself = 7,
		count = 8,

		invalid = count,
	}
	public BuffType type;

	public static List<Buff> all = new List<Buff>();

	[System.NonSerialized]
	public Rigidbody rb;

	[System.NonSerialized]
	public Transform tr;
	
	void Awake ()
	{

		rb = GetComponent<Rigidbody>();

		tr = transform;

		Destroy(gameObject, 30f);

		all.Add(this);
	}

	void OnDisable()
	{
		all.Remove(this);
	}

	public void CmdCollected()
	{
		Destroy(gameObject);
	}

}
