/*
 * Picks a homing target. FindBestTarget filters every PlayerOrAi down to living, visible enemies
 * of the given team other than skipMe. ProcessTargetAngle then keeps the one with the highest
 * score inside a forward depth band and a cone around shooterForward. When no one qualifies, null
 * is returned.
 */
using UnityEngine;

public static class Targeting
{
    public static Vector3 GetTargetPosition(Transform tr)
    {
        Vector3 position = tr.position;
        // Raises the point by one unit.
        position.y++;
        return position;
    }

    private static void ProcessTargetAngle(PlayerOrAi predictedTarget, Vector3 bulletPos, Vector3 shooterForward,
        float nearZ, float range, ref PlayerOrAi confirmedTarget, float targetingCosineSquared, ref float best)
    {
        Vector3 toTarget = predictedTarget.tr.position - bulletPos;
        float forwardDistance = UGen.Dot(toTarget, shooterForward);
        if (forwardDistance > range || forwardDistance < nearZ)
        {
            return;
        }

        float forwardDistanceSquared = u.FloatN.Squared(forwardDistance);
        float distanceSquared = toTarget.sqrMagnitude;
        // A squared cone test: with the forward distance already at least nearZ, f² > cos² · d²
        // means the target lies inside the cone.
        if (forwardDistanceSquared <= targetingCosineSquared * distanceSquared)
        {
            return;
        }

        // The score is cos² of the angle over ln(1 + d²), which favours centred, nearer targets.
        // Dead ahead at 10 units scores 1/ln(101) ≈ 0.217; at 20 units it scores 1/ln(401) ≈
        // 0.167.
        float score = forwardDistanceSquared / (Unity.Mathematics.math.log(1f + distanceSquared) * distanceSquared);
        if (score > best)
        {
            best = score;
            confirmedTarget = predictedTarget;
        }
    }

    public static PlayerOrAi FindBestTarget(Vector3 bulletPos, Vector3 shooterForward, float zOffset, float nearZ,
        float range, float targetingCosine, byte team, PlayerOrAi skipMe)
    {
        PlayerOrAi bestTarget = null;
        // Moving the origin back by zOffset and extending nearZ and range by the same amount keeps
        // the band measured from the original point. Lowering the origin by one is the same as
        // aiming one unit above each candidate.
        bulletPos -= zOffset * shooterForward;
        bulletPos.y--;
        nearZ += zOffset;
        range += zOffset;
        // Starts at 0 so any candidate passing both tests is chosen over no target.
        float best = 0f;
        int count = PlayerOrAi.all.Count;
        float targetingCosineSquared = u.FloatN.Squared(targetingCosine);
        for (int i = 0; i < count; i++)
        {
            PlayerOrAi candidate = PlayerOrAi.all[i];
            if (!candidate.isDead && !Team.IsSameTeam(candidate.team, team) && !candidate.isInvisible && candidate != skipMe)
            {
                ProcessTargetAngle(candidate, bulletPos, shooterForward, nearZ, range, ref bestTarget, targetingCosineSquared, ref best);
            }
        }
        return bestTarget;
    }
}
