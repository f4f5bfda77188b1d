/*
 * Holds one tracked key, its sample history and its graph track.
 */
using System.Collections.Generic;
internal class TrackedValueData
{
    internal ValueDisplayAdminToolTrack valueDisplayAdminToolTrack;
    internal string key;
    internal List<float> values = new List<float>();
}
