using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// A bait shot: while it exists baddies walk to the closest one and eat it. It can be picked up
/// and thrown; a melee hit or a baddie eating it destroys it for everyone.
/// </summary>
public class BaitGunBullet : Bullet, IHandInteractable
{
    public static readonly List<BaitGunBullet> bait = new List<BaitGunBullet>();

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!bait.Contains(this)) bait.Add(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        bait.Remove(this);
    }

    /// <summary>Destroys the bait on every peer (the owner does the network destroy).</summary>
    public void CmdDestroy()
    {
        bait.Remove(this);
        photonView.RPC(nameof(RPCBaitDestroy), RpcTarget.All, true);
    }

    [PunRPC]
    void RPCBaitDestroy() => Die();

    public bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding) => !hasWeapon && currentlyHolding == null;

    public GameObject Grabbed()
    {
        if (!hasAuthority) photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
        if (rb != null) rb.isKinematic = true;
        return gameObject;
    }

    public void Dropped(bool thrown)
    {
        if (rb != null) rb.isKinematic = false;
    }
}
