/*
 * Plays a pooled hit effect and sound where something collides with the play-space barrier. Each
 * barrier plays at most once every 0.375 seconds, and only while RecordingTools.showBarrier is on.
 * Effects come from a static stack shared by all barriers, or are instantiated from PhotonPool's
 * prefab. A TRoutine deactivates each effect after 0.625 seconds and pushes it back onto the
 * stack.
 */
using System.Collections.Generic;
using System.Collections;
using DarkTonic.MasterAudio;
using EvviNex.TRoutines;
using UnityEngine;
using u;

public class ForceFieldEffect : MonoBehaviour
{
    private static WaitForSeconds waitForFF = new WaitForSeconds( 0.625f );

    private static Stack<GameObject> effects = new Stack<GameObject>();

    private float nextPlayTime = 0;

    public void OnCollisionEnter( Collision collision )
    {
        if ( Time.time < nextPlayTime || !RecordingTools.showBarrier )
        {
            return;
        }

        nextPlayTime = Time.time + 0.375f;

        GameObject otherGo = collision.gameObject;
        if ( Layer.IsLayerGhost( otherGo ) )
        {
            // allow free roam camera to bypass collision

            PlayerCharacter otherPc = otherGo.GetComponent<PlayerCharacter>();
            if ( otherPc.hasAuthority && CameraManager.isFree )
            {
                return;
            }
        }

        Vector3 normal = collision.contacts[ 0 ].normal;
        Vector3 point = collision.contacts[ 0 ].point;

        // Crossing with (1,1,1) gives a forward vector perpendicular to the normal, so the
        // effect's up axis points along the contact normal. The result degenerates if the normal
        // is parallel to (1,1,1).
        Quaternion rotation = Quaternion.LookRotation( Vector3.Cross( new Vector3( 1, 1, 1 ), normal ), normal );

        GameObject effect;
        // Discards entries whose objects were destroyed (Unity null) before reusing one.
        while ( effects.Count > 0 && effects.Peek() == null )
        {
            effects.Pop();
        }
        if ( effects.Count > 0 )
        {
            effect = effects.Pop();
            effect.transform.SetPositionAndRotation( point, rotation );
            effect.SetActive( true );
        }
        else
        {
            effect = Instantiate<GameObject>( SingleMonoBehaviour<u.PhotonPool>.instance.forceFieldEffectPrefab, point, rotation );
        }

        // Gives the shader the contact time, measured in time since level load.
        effect.GetComponent<Renderer>().material.SetFloat( "_TimeContact", Time.timeSinceLevelLoad );

        MasterAudio.PlaySound3DAtVector3AndForget( "hitPlayspaceBounds", point, 1, null, 0, null );

        TRoutine.Start( ReleaseForceField( effect ) );
    }

    private static IEnumerator ReleaseForceField( GameObject ff )
    {
        yield return waitForFF;

        // Only an effect that is still active is deactivated and pushed. One already inactive is
        // left out of the stack.
        if ( ff.activeSelf )
        {
            ff.SetActive( false );

            effects.Push( ff );
        }
    }
}
