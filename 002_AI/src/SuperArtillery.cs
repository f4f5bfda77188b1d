/*
 * Limits firing with heat. Each shot adds 0.625, heat drains by 1 per second, and reaching 4 locks
 * the weapon until heat falls back to 0; a red outline shows while it is locked.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class SuperArtillery : Weapon
{
    public float heat;
    public bool isInCooldown;

    private const float cooldownGain = 1f;
    private const float heatPerShot = 0.625f;
    public const float maxHeat = 4f;

    public override bool IsInCooldown()
    {
        return isInCooldown;
    }

    public override void Update()
    {
        base.Update();
        // These checks run before this frame's cooling. Mathf.Max clamps heat to exactly 0, which
        // is what lets the equality test end the cooldown.
        if (isInCooldown && heat == 0f)
        {
            isInCooldown = false;
            UGen.ClearOutline(base.gameObject);
        }
        else if (!isInCooldown && heat >= maxHeat)
        {
            isInCooldown = true;
            UGen.SetOutline(base.gameObject, 1f, Color.red, false);
        }
        heat = Mathf.Max(0f, heat - Time.deltaTime * cooldownGain);
    }

    public override Bullet Fire(GameObject ignoreCollisions, bool hasBfg,
        List<int> otherBullets, bool isReentry)
    {
        if (isInCooldown)
        {
            return null;
        }
        // Seven quick shots reach 4.375, so the next Update starts a cooldown that lasts about 4.4
        // s.
        heat += heatPerShot;
        return base.Fire(ignoreCollisions, hasBfg, otherBullets, isReentry);
    }
}
