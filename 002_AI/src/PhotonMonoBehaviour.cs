/*
 * Caches this object's PhotonView in Awake and reports whether the local client owns it, so
 * derived classes can claim ownership.
 */
using UnityEngine;
using Photon.Pun;

// Wraps PhotonView to MonoBehaviour for easier use
public class PhotonMonoBehaviour : MonoBehaviour
{
    [System.NonSerialized]
    public PhotonView photonView;

    protected virtual void Awake()
    {
        photonView = PhotonView.Get(this);
    }

    public bool hasAuthority { get { return photonView.IsMine; } }

    internal void TakeOwnership()
    {
        if(hasAuthority)
        {
            return;
        }
        // Gives ownership to the local player's actor number.
        photonView.TransferOwnership(PhotonNetwork.LocalPlayer.ActorNumber);
    }


}
