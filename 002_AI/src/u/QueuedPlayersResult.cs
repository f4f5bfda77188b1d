using System;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using u;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using User = Firebase.Auth.FirebaseUser;
using Random = UnityEngine.Random;
#if IS_SERVER_BUILD
using Firebase;
#endif

namespace u {
	internal class QueuedPlayersResult {
		internal int   count;
		internal int[] ugids;
	}
}
