/*
 * Parses a dotted version string into up to three integer parts and compares two versions by their
 * first two parts.
 */
using System; //For: string
using EvviNex;

public class DaldatecVersion {
    public int v0;
    public int v1;
    public int v2;

    /// <summary>
    /// version format := positive number | {positive}.{positive} | {positive}.{positive}.{positive}
    /// </summary>
    public DaldatecVersion(string version) {
        string[] vStrings = version.Split('.');
        if (vStrings.IsNullOrEmpty()) {
            v1 = int.Parse(version);
            return;
        }
    
        // "1.2.5" gives v0=1, v1=2, v2=5, while a lone number such as "3" lands in v1 and leaves
        // v0 at 0.
        if (vStrings.Length >= 2) {
            v0 = int.Parse(vStrings[0]);
            v1 = int.Parse(vStrings[1]);
            if (vStrings.Length >= 3) {
                v2 = int.Parse(vStrings[2]);
            }
        } else {
            v1 = int.Parse(vStrings[0]);
        }
    }

    
    /// <summary>
    /// Checks v0 first, then v1, and never reads v2, so 1.3 beats 1.2 but equal versions return
    /// false.
    /// </summary>
    public bool AmINewer(DaldatecVersion b) {
        if (v0 > b.v0) return true;
        if (v0 < b.v0) return false;
        if (v1 > b.v1) return true;
        return false;
    }
    
    public bool AmINewer(string b) {
        return this.AmINewer(new DaldatecVersion(b));
    }
}
