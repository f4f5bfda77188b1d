/*
 * Streak reward claim reply type with no fields.
 */
using UnityEngine;
public class ClaimStreakRewardResponse
{

}
