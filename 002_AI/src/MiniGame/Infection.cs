/*
 * Runs the infection tag mode: infected players and AIs move to team 3, go into a static list and
 * receive the infection material. Every infection goes through SetInfected, which broadcasts
 * RPCInfectionSetInfected so that all clients apply the same change. The master sends the full
 * list to late joiners through RPCInfectionSetAllInfected. The master also picks a random player
 * when nobody is infected, and each infection that is applied rechecks whether the match must end.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace MiniGame
{
   internal class Infection : MiniGameS< Infection >
   {
      internal static bool      remoteInitialized;
      internal static List< PlayerOrAi > infected = new List< PlayerOrAi >();
      internal static Action< PlayerOrAi, PlayerOrAi > onInfected;
      private const   byte      infectedTeam   = 3;
      private const   byte      uninfectedTeam = 0;

      private void CleanInfected()
      {
         // Walks backward so that RemoveAt never shifts entries that have not been visited yet,
         // and drops entries that now compare equal to null.
         int i = infected.Count;

         while ( --i >= 0 )
         {
            if ( infected[ i ] == null )
            {
               infected.RemoveAt( i );
            }
         }
      }

      internal static bool HasInfected()
      {
         // Requires the instance to exist, because it prunes the list through it before counting.
         instance.CleanInfected();
         return infected.Count > 0;
      }

      /// <summary>
      /// The master holds the list from the start. Other clients count as initialized only once the
      /// full list has arrived.
      /// </summary>
      internal static bool initialized => PhotonNetwork.IsMasterClient || remoteInitialized;

      internal static bool IsInfected( PlayerOrAi pc )
      {
         return pc.team == infectedTeam;
      }

      internal static void SetInfected( PlayerOrAi source, PlayerOrAi pc )
      {
         if ( ! pc )
         {
            return;
         }

         // Sent to all clients including this one, so the sender applies the infection through the
         // same RPC path. A missing source is sent as -1.
         instance.photonView.RPC( nameof ( RPCInfectionSetInfected ), RpcTarget.All, true, ( source ? source.playerId : -1 ), pc.playerId );
      }

      internal override void PlayerJoined( Player newPlayer, float timeSinceMatchStart )
      {
         base.PlayerJoined( newPlayer, timeSinceMatchStart );

         // Only the master answers. It sends the ids of every current infected to the new player
         // alone.
         if ( hasAuthority )
         {
            CleanInfected();

            int i = infected.Count;
            int[] ids = new int[ i ];

            for ( int j = 0; j < i; j++ )
            {
               ids[ j ] = infected[ j ].playerId;
            }

            photonView.RPC( nameof ( RPCInfectionSetAllInfected ), newPlayer, true, ids );
         }
      }

      internal override void PlayerLeft( Player newPlayer )
      {
         Invoke ( nameof ( CheckWinCondition ), 0.5f );
      }

      internal override bool EvaluateEligability()
      {
         return ScoreManager.isInfection;
      }

      // can come from the main client or a remote client
      // main client is the one running AI, so when they say somebody has been infected, we listen
      [PunRPC]
      private void RPCInfectionSetInfected( int sourcePlayerId, int photonPlayerId )
      {
         PlayerOrAi pc = PlayerOrAi.GetFromPlayerId( photonPlayerId );

         if ( pc == null )
         {
            return;
         }

         CleanInfected();

         // A duplicate infection changes nothing except a minimap refresh.
         if ( IsInfected( pc ) )
         {
            SingleMonoBehaviourAuto<MinimapController>.instance?.UpdateSymbols();
            return;
         }

         pc.team = infectedTeam;
         infected.Add( pc );
         pc.SetInfectionMaterial( true );
         
         // An infection with no source (the roulette's pick) is announced too, with a null source.
         if ( sourcePlayerId == PlayerOrAi.playerIdInvalid )
         {
            onInfected?.Invoke( null, pc );
         }
         else
         {
            PlayerOrAi source = PlayerOrAi.GetFromPlayerId( sourcePlayerId );
            
            onInfected?.Invoke( source, pc );

            // Only a source that resolves earns a TagCount. An id that no longer maps to anyone
            // still reaches onInfected, as null.
            if ( source != null )
            {
               source.stats[ nameof( ItemTracker.Counter.TagCount ) ]++;
            }
         }

         CheckWinCondition();
         SingleMonoBehaviourAuto<MinimapController>.instance?.UpdateSymbols();
      }

      private void CheckWinCondition()
      {
         // Counts players plus AIs. Example: with 5 participants and 4 infected, the first test
         // closes matchmaking. With 5 infected, both tests pass and everyone loses. With 2
         // participants and 1 infected, neither test passes, since the first needs more than two
         // participants.
         int c = PlayerCharacter.allPlayers.Count + AiWander.allAis.Count;
         CleanInfected();
         int i = infected.Count;

         if ( c <= i + 1 && c > 2 )
         {
            NetworkManager.EndFurtherMatchmaking();
         }

         if ( c <= i && c >= 2 )
         {
            // NOTE: there is no winner.
            NetworkManager.EndFurtherMatchmaking();
            // The result is reported through the first entry of allPlayers, so that list must be
            // non-empty here.
            PlayerCharacter.allPlayers[ 0 ].CmdFinished( FinishedSelection.everyoneLost );
         }
      }

      [PunRPC]
      private void RPCInfectionSetAllInfected( int[] photonPlayerIds )
      {
         // Set before the ids are applied, so initialized becomes true even when the list is
         // empty.
         remoteInitialized = true;

         foreach ( int id in photonPlayerIds )
         {
            RPCInfectionSetInfected( -1, id );
         }
      }

      private void OnEnable()
      {
         StartCoroutine ( UpdateCoroutine() );
      }

      private void OnDisable()
      {
         // Stops the spawn coroutine, restores the normal material on each remaining infected
         // entry and empties the shared static list, so a later round starts with no one infected.
         StopAllCoroutines();
         CleanInfected();

         foreach ( PlayerOrAi pc in infected )
         {
            pc.SetInfectionMaterial( false );
         }

         infected.Clear();
      }

      private IEnumerator UpdateCoroutine()
      {
         // One cached 5 s wait is reused: three yields give a 15 s grace period, then the loop
         // checks every 5 s.
         WaitForSeconds wait = new WaitForSeconds( 5.0f );
         yield return wait;
         yield return wait;
         yield return wait;

         while ( true )
         {
            yield return wait;

            if ( ScoreManager.hasGameEnded )
            {
               // Leaves the loop for good once the game has ended. It restarts only when the
               // component is enabled again.
               break;
            }

            if ( hasAuthority )
            {
               CleanInfected();

               if ( infected.Count == 0 )
               {
                  // Picks only from PlayerCharacter.allPlayers, so AIs are never the first
                  // infected, and there is no source.
                  SetInfected( null, PlayerCharacter.allPlayers.SelectRandom() );
               }
            }
         }
      }
   }
}
