/*
 * Pop-up target blocks raise and lower their first child on a loop while the game is in play
 * (destruction) mode, and they hide it in other modes. A coroutine first waits a random delay so
 * that blocks do not rise in sync. It then repeatedly animates the child up, holds it, animates it
 * down, hides it, and waits again. When a bullet with authority strikes the raised child, the
 * block records the shooter and dies. Collisions with the rest of the block go to the base
 * handler.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

public class PopupVoxel : VoxelData
{
    const int animationFrames = 128;
    const float popupDuration = 30f;
    const float delayDuration = 30f;

    override public void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);

        if (GameStateManager.isStateDestruction)
        {
            // The coroutine is started and stopped by its string name, which is what allows
            // StopCoroutine("Coroutine") to halt it.
            StartCoroutine("Coroutine");
        }
        else
        {
            popupChild.SetActive(false);
            StopCoroutine("Coroutine");
        }
    }

    /// <summary>
    /// The popup is assumed to be the block's first child.
    /// </summary>
    GameObject popupChild { get { return transform.GetChild(0).gameObject; } }

    IEnumerator Coroutine()
    {
        GameObject child = popupChild;
        Vector3 c0 = child.transform.localPosition;

        // The initial wait is a random fraction of popupDuration, between 0 and 30 seconds.
        yield return new WaitForSeconds(popupDuration * Random.value);

        while (true)
        {
            // 'open' it's shutter
            child.SetActive(true);
            for (int i = 0; i < animationFrames; i++)
            {
                // Over 128 physics steps the angle runs from 0 up to just under pi/2, so y rises
                // from -1 to nearly 1; at i=64, sin(pi/4)≈0.707 gives y≈0.414.
                c0.y = -1f + 2f * Mathf.Sin(i / (float)animationFrames * 0.5f * 3.1415926535897931f);
                child.transform.localPosition = c0;
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(popupDuration);

            //  'close' it's shutter
            for (int i = 0; i < animationFrames; i++)
            {
                // This mirrors the rise, taking y from 1 down to nearly -1.
                c0.y = 1f - 2f * Mathf.Sin(i / (float)animationFrames * 0.5f * 3.1415926535897931f);
                child.transform.localPosition = c0;
                yield return new WaitForFixedUpdate();
            }
            child.SetActive(false);

            yield return new WaitForSeconds(delayDuration);
        }
    }

    override public void OnCollisionEnter(Collision collision)
    {
        // Only the first contact's own collider is checked to decide whether the child was hit.
        GameObject thisChild = collision.contacts[0].thisCollider.gameObject;
        if (thisChild == popupChild)
        {
            // only if in destruction mode
            if (GameStateManager.isStateDestruction)
            {
                // play hit sound
                MasterAudio.PlaySound3DAtVector3AndForget("hitTarget", thisChild.transform.position);

                Bullet bullet = collision.gameObject.GetComponent<Bullet>();
                if (bullet && bullet.hasAuthority)
                {
                    // The shooter is stored before Die so that the kill is credited to the
                    // bullet's owner.
                    lastHitBy = bullet.GetOwnerId();
                    Die((WeaponFamily)bullet.weaponId, true);
                }
            }
        }
        else
        {
            base.OnCollisionEnter(collision); // yeah yeah bad practice to have a abstract base handle non-serialized fields like this
        }
    }
}
