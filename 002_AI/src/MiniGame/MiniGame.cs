/*
 * Base for minigame components. Each one adds itself to the static all array in Awake and removes
 * itself in OnDestroy. The static methods fan out over that array: DestructionStarted enables each
 * minigame whose EvaluateEligability returns true, DestructionEnded disables every one, and the
 * join, leave and master-change dispatchers reach only enabled minigames.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MiniGame
{
   internal abstract class MiniGame : MonoBehaviour
   {
      [System.NonSerialized]
      internal PhotonView photonView;

      /// <summary>
      /// Authority means being the Photon master client, so it moves whenever the master changes.
      /// </summary>
      internal static bool hasAuthority                      => PhotonNetwork.IsMasterClient;
      internal static MiniGame[] all = new MiniGame[0];

      internal virtual bool EvaluateEligability()
      {
         return true;
      }

      internal virtual void PlayerJoined( Player newPlayer, float timeSinceMatchStart )
      {
      }

      internal virtual void PlayerLeft( Player newPlayer )
      {
      }

      internal virtual void MasterClientChanged()
      {
      }

      /// <summary>
      /// Overrides must call base. Otherwise photonView stays unset and the minigame never receives
      /// the static dispatches.
      /// </summary>
      internal virtual void Awake()
      {
         photonView = PhotonView.Get( this );
         UGen.Add( ref all, this );
      }

      protected virtual void OnDestroy()
      {
         UGen.RemoveObject( ref all, this );
      }

      internal static void DestructionStarted()
      {
         foreach ( MiniGame mg in all )
         {
            // Setting enabled here triggers each subclass's OnEnable or OnDisable, which is where
            // rounds start and stop.
            mg.enabled = mg.EvaluateEligability();
         }
      }

      internal static void DestructionEnded()
      {
         foreach ( MiniGame mg in all )
         {
            mg.enabled = false;
         }
      }

      internal static void StaticMasterClientChanged()
      {
         foreach ( MiniGame mg in all )
         {
            if ( mg.enabled )
            {
               mg.MasterClientChanged();
            }
         }
      }

      internal static void StaticPlayerJoinedInProgress( Player player, float timeSinceMathStart )
      {
         foreach ( MiniGame mg in all )
         {
            if ( mg.enabled )
            {
               mg.PlayerJoined( player, timeSinceMathStart );
            }
         }
      }

      internal static void StaticPlayerLeft( Player player )
      {
         foreach ( MiniGame mg in all )
         {
            if ( mg.enabled )
            {
               mg.PlayerLeft( player );
            }
         }
      }
   }
}
