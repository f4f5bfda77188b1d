/*
 * Reply to completing a personal treasure hunt key, holding only a success flag.
 */
using System;

[Serializable]
[ResponseProgression]
public class CompletePersonalTreasureHuntKeyResponse
{
    public bool success;
}
