/*
 * Admin-tagged twin of CompletePersonalTreasureHuntKeyResponse with the same single success flag.
 */
using UnityEngine;

[System.Serializable]
[ResponseAdmin]
public class CompletePersonalTreasureHuntKeyResponseAdmin
{
    public bool success;
}
