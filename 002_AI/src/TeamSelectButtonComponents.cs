/*
 * Inspector references to the borders TeamSelectButton recolours, plus a players transform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TeamSelectButtonComponents
{
	public Graphic iconBorder;
	public Graphic flagBorder;
	public Transform players;
}
