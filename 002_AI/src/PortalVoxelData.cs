/*
 * Paired portal blocks teleport moving rigidbodies from one portal to its partner. Pairing happens
 * during construction: the first portal placed waits in ConstructionManager.firstPlacedPortal, and
 * the next one links to it and clears that slot. The colors show which half of a pair the next
 * placement will be. On entry, a body is moved to the partner's position, seated gizmo riders and
 * the local player's held object are shifted by the same offset, and both portals get a short
 * shared cooldown. In play mode, each pair also adds one navigation link for pathfinding.
 */
using DarkTonic.MasterAudio;
using NewtonVR;
using u;
using UnityEngine;

public class PortalVoxelData : VoxelData
{
    static public Color colorSecondPortal = new Color(1f, 0.5f, 0f, 1f);
    static public Color colorFirstPortal = new Color(0.2f, 0.333f, 1f, 1f);

    /// <summary>
    /// This is the time before which this portal ignores entries; it is shared with the partner on
    /// each teleport.
    /// </summary>
    float nextValidTeleport;
    [SerializeField] GameObject _particlePrefabOnEnter, _particlePrefabOnExit;
    [SerializeField] public PortalVoxelData _otherPortal;

    public static void ColorPortal(GameObject go)
    {
        Renderer r = go.GetComponent<Renderer>();
        if (r)
        {
            // The color is chosen by whether a first portal is still waiting: orange if one is
            // pending, blue if none is.
            r.material.color = ConstructionManager.firstPlacedPortal != null ? colorSecondPortal : colorFirstPortal;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        GameObject other_go = other.gameObject;

        if ( other.isTrigger )
        {
            // ignore triggers - don't want to transport any collider-like triggers (may trap a powerup or on far side wall of portal)
            return;
        }

        Rigidbody rb = other.attachedRigidbody;
        if ( other.attachedRigidbody == null )
        {
            return;
        }
        if ( rb.isKinematic || rb.IsSleeping() )
        {
            return;
        }
        // Inside the cooldown window the entry is ignored, which keeps a body that arrives at the
        // partner from being bounced straight back.
        if ( Time.time <= nextValidTeleport )
        {
            return;
        }

        if ( null == _otherPortal )
        {
            Debug.LogError( "PortalVoxelData: no other portal set" );
            return;
        }

        // The offset is taken before the move so that riders and held objects can be shifted by
        // the same amount.
        Vector3 deltaP = _otherPortal.transform.position - rb.position;
        rb.position = _otherPortal.transform.position;

        PlayerCharacter playerCharacter = other_go.GetComponent<PlayerCharacter>();

        Gizmo r = Gizmo.Get(other_go);
        if ( r )
        {
            foreach ( var seat in r.seats )
            {
                if ( seat.sitter )
                {
                    if ( seat.sitter.hasAuthority )
                    {
                        // Only a seated player with authority becomes the local player whose
                        // teleport flag and held object are updated below.
                        if ( seat.sitter is PlayerCharacter localPlayer )
                        {
                            playerCharacter = localPlayer;
                        }
                    }
                    seat.sitter.rb.position = seat.sitter.rb.position + deltaP;
                }
            }
        }

        if ( playerCharacter && playerCharacter.hasAuthority )
        {
            playerCharacter.hasTeleportedSinceLastSerialized = true;

            GameObject go = NVRPlayer.Instance.RightHand.heldGo;
            if ( go != null )
            {
                // also transport its held object
                go.transform.position += deltaP;
            }
        }
        PlayEffect( true );
        _otherPortal.PlayEffect( false );

        // The cooldown is 0.5 seconds, applied to both ends.
        nextValidTeleport = Time.time + 0.5f;
        _otherPortal.nextValidTeleport = nextValidTeleport;
    }

    public void PlayEffect(bool enterOrExit)
    {
        GameObject particlePrefab = enterOrExit ? _particlePrefabOnEnter : _particlePrefabOnExit;
        if ( null != particlePrefab )
        {
            Object.Destroy( Object.Instantiate( particlePrefab, transform.position, transform.rotation ), 1f );
        }

        if ( enterOrExit )
        {
            MasterAudio.PlaySound3DAtVector3AndForget( SoundManager.Id( _actionSound ), transform.position );
        }
    }

    override public void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);
        // Only the portal with the larger-id partner adds the link, so each pair adds it once;
        // portals with equal ids add none.
        if (GameStateManager.isStateDestruction && _otherPortal && _otherPortal.id > id)
        {
            PathUpdateManager.NodeLinkData linkData = new PathUpdateManager.NodeLinkData();
            // Both ends are lowered by Grid.voxelOrigin before being stored as the link's
            // endpoints.
            linkData.c0 = transform.position - Vector3.up * Grid.voxelOrigin;
            linkData.c1 = _otherPortal.transform.position- Vector3.up * Grid.voxelOrigin;
            PathUpdateManager.nodeLinks.Add(linkData);
        }
    }

    /// <summary>
    /// This links the two portals in both directions.
    /// </summary>
    public void Link( PortalVoxelData b )
    {
        _otherPortal = b;
        b._otherPortal = this;
    }

    override public void OnPlaced()
    {
        base.OnPlaced();

        PortalVoxelData otherPortal = ConstructionManager.firstPlacedPortal;

        if (null == otherPortal)
        {
            ConstructionManager.firstPlacedPortal = this;
        }
        else
        {
            _otherPortal = otherPortal;
            otherPortal._otherPortal = this;

            // This is colored while firstPlacedPortal is still set, so the second portal gets the
            // orange color.
            ColorPortal( gameObject );


            ConstructionManager.firstPlacedPortal = null;
        }
        // The placeholder is recolored after the slot changes. After the first placement it shows
        // orange (a partner is pending); after the second it shows blue again.
        if ( ConstructionManager.placeholderBlock )
        {
            ColorPortal( ConstructionManager.placeholderBlock );
        }
    }
}
