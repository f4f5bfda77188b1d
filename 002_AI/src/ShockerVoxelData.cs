using Photon.Pun;
using UnityEngine;

/// <summary>
///   <para>A voxeldata class for shocker blocks which send out deadly sparks.</para>
/// </summary>
/// <seealso cref="VoxelData"/>
public class ShockerVoxelData : VoxelData {
  [SerializeField] private GameObject lightningPrefab;
  private const float aiDamage = 80f;
  [SerializeField] private float deltaVelocity;

  /// <summary>
  ///   <para>Destroys the voxel, causing it to send sparks which deal damage and move other players.</para>
  /// </summary>
  /// <param name="weaponId">The weapon family, also used for the damage dealt to AI.</param>
  public override void DoDestructionOnClient(WeaponFamily weaponId) {
    base.DoDestructionOnClient(weaponId);
    Vector3 center = transform.position;
    // The layer mask 12288 is bits 12 and 13, so the 9-unit sphere only finds colliders on those
    // two layers.
    Collider[] colliders = Physics.OverlapSphere(center, 9f, Layer.playerMask | Layer.botMask);
    var byID = lastHitBy;
    foreach (Collider c in colliders) {
      // Adding two units of up before normalizing tilts the push upward, so targets level with the
      // block are thrown up and away, not only sideways.
      Vector3 normalized = (c.bounds.center - center + Vector3.up * 2f).normalized;
      if ((bool)c.attachedRigidbody) {
        c.attachedRigidbody.AddForce(normalized * deltaVelocity, ForceMode.VelocityChange);
      }
      PlayerCharacter player = c.GetComponent<PlayerCharacter>();
      if ((bool)player) {
        // The foot spring is switched off for a quarter second so the upward velocity change is
        // not cancelled at once.
        player.DisableFootSpring(0.25f);
        if (!Team.IsPhotonPlayerIdFriendlyFire(player.team, byID) &&
            !player.IsProtectedByFlag(normalized, center)) {
          // The damage value is far above normal amounts so the hit is meant to kill, with
          // friendly fire and flag protection checked first.
          player.TakeDamage(Damage.killDamage, lastHitBy, WeaponFamily.none, true, Damage.Type.physical);
          // Only the client that destroyed the block shows the floating score, and never for a hit
          // on its own character.
          if (byID == PhotonNetwork.LocalPlayer.ActorNumber && player.photonView.OwnerActorNr != byID) {
            FloatingText.Create(5000, c.gameObject.transform.position, byID, 1f, 1f, 3f);
          }
        }
      }
      AiWander ai = c.GetComponent<AiWander>();
      if ((bool)ai) ai.TakeDamage(aiDamage, (WeaponId)weaponId);
      // One bolt is spawned per collider hit and removed after one second.
      GameObject bolt = Instantiate(lightningPrefab, center, Quaternion.identity);
      bolt.GetComponent<LightningBolt>().target = c.transform;
      Destroy(bolt, 1f);
    }
  }
}
