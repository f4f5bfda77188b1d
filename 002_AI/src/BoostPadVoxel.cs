using static UGen;
using UnityEngine;
using DarkTonic.MasterAudio;

public class BoostPadVoxel : VoxelData
{
    [SerializeField] Vector3 actingForceDir = new Vector3(0, 1, 0);
    [SerializeField] Vector3 selfForceDir = new Vector3(0, -1, 0);
    [SerializeField] float actingSpeed = 20f;
    [SerializeField] float selfSpeed = 20f;

    /// <summary>
    /// These defaults only hold until OnEnable recomputes them from the serialized directions.
    /// </summary>
    Vector3 inverseActingForceDir = new Vector3(0, -1, 0);
    Vector3 inverseSelfForceDir = new Vector3( 0, 1, 0);

    public void DoBoost(Rigidbody playerRB)
    {
        if (playerRB == null) {
            Debug.LogError("No player rigidbody!");
            return;
        }
        // Multiplies velocity per pad-local axis by the inverse mask; with acting (0,1,0) the mask is
        // (1,0,1), so local vertical velocity is zeroed and local horizontal kept before the impulse.
        playerRB.velocity = transform.rotation * Vector3.Scale(Quaternion.Inverse(transform.rotation) * playerRB.velocity, inverseActingForceDir);
        
        Vector3 actingForce = transform.rotation * actingForceDir;
        // Normalized, so the serialized vector only sets direction and actingSpeed sets magnitude.
        playerRB.AddForce(actingSpeed * actingForce.normalized, ForceMode.Impulse);

        // A zero self direction skips pushing the block itself.
        if (selfForceDir.sqrMagnitude > float.Epsilon)
        {
            Rigidbody selfRb = GetRb(false, true);
            // This early return also skips the dash sound below.
            if (selfRb == null)
                return;
            
            Vector3 selfForce = transform.rotation * selfForceDir;
            selfRb.AddForce(selfSpeed * selfForce.normalized, ForceMode.Impulse);
        }

        Vector3 dashPos = playerRB.transform.position;
        MasterAudio.PlaySound3DAtVector3AndForget("dash", dashPos);
    }

    private void OnEnable()
    {
        // Gives 1 minus each component (its magnitude for the acting mask); this is a clean per-axis mask only for unit axis
        // directions such as (0,1,0).
        inverseActingForceDir = new Vector3(1-Mathf.Abs(actingForceDir.x), 1-Mathf.Abs(actingForceDir.y), 1-Mathf.Abs(actingForceDir.z));
        inverseSelfForceDir = new Vector3(1-selfForceDir.x, 1-selfForceDir.y, 1-selfForceDir.z);
    }
}
