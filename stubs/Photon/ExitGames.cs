// Stand-in for ExitGames.Client.Photon (Photon3Unity3D): Hashtable, protocol and peer basics, in one process.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // Photon's property table: a dictionary whose indexer returns null for a missing key.
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }
        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out var v) ? v : null; }
            set { base[key] = value; }
        }
        public object Clone() { var h = new Hashtable(Count); foreach (var kv in this) h[kv.Key] = kv.Value; return h; }
        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in this) parts.Add(kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }

    public class PhotonPeer
    {
        internal bool connected;
        public bool ReuseEventInstance { get; set; }
        public int RoundTripTime { get; internal set; }
        // The server clock in milliseconds (wraps like an int), running with the engine's clock; 0 until connected, as before the clock is synced.
        public int ServerTimeInMilliSeconds => connected ? (int)((double)UnityEngine.Time.realtimeSinceStartup * 1000) | 1 : 0;
    }
}

namespace ExitGames.Client.Photon
{
    // Photon's UDP transport: the game only constructs one to keep the type (SceneLoader.LinkMeIn); one process sends nothing.
    public class SocketUdpAsync
    {
        public SocketUdpAsync(PhotonPeer npeer) { }
    }
}

namespace ExitGames.Client.Photon.StructWrapping
{
    // Photon's boxing-free value wrappers; one game file imports the namespace and calls nothing in it.
    public static class StructWrapperUtility { }
}
