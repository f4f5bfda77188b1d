using UnityEngine;

public class IdleAnimator : MonoBehaviour
{
	public float angularVelocity = 90f;
	private float offset;

	private Quaternion baseRotation;
	// Start is called before the first frame update
	void Start()
    {
		// A random phase per instance keeps neighbours from spinning in step.
		this.offset = Random.Range(-180, 180.0f);
		this.baseRotation = transform.localRotation;
	}

    // Update is called once per frame
    void Update()
    {
		if (this.angularVelocity != 0)
		{
			// Angle comes from absolute time, so at 90 degrees per second it repeats every 4
			// seconds.
			transform.localRotation = Quaternion.Euler(0, Time.time * this.angularVelocity + this.offset, 0) * this.baseRotation;
		}
	}
}
