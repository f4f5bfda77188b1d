/*
 * Pulls bullets, buffs and bots inside its trigger toward this object and points the attached
 * lightning bolt at them.
 */
using System;
using UnityEngine;

public class MagnetForceAndSensor : MonoBehaviour
{
	LightningBolt lightningbolt;

	protected void Awake()
	{
		this.lightningbolt = this.GetComponent<LightningBolt>();
	}

	const float pullingForce = 40;
	const float pullingForceBot = 8;

	void OnTriggerStay(Collider other)
	{
		GameObject g = other.gameObject;
		if(Layer.IsLayerBullet(g) || Layer.IsLayerBuff(g) || Layer.IsLayerBot(g))
		{
			Vector3 dirToMe = this.gameObject.transform.position - g.transform.position;
			dirToMe.Normalize();

			if(other.attachedRigidbody)
			{
				// Acceleration mode ignores mass. Bots get 8 and everything else gets 40.
				other.attachedRigidbody.AddForce(dirToMe * (Layer.IsLayerBot(g)?pullingForceBot:pullingForce), ForceMode.Acceleration);
			}

			// With several objects inside, the target is whichever one stayed most recently.
			lightningbolt.target = other.gameObject.transform;
		}
	}

	void OnTriggerExit(Collider other)
	{
		// The target is cleared only when the object leaving is the current target.
		if(lightningbolt.target == other.gameObject.transform)
		{
			lightningbolt.target = null;
		}
	}
}
