/*
 * Runs keep-away. After a 3 s delay, the master client checks once a second whether a FlagHandler
 * instance exists. If none does, it instantiates a networked KeepAwayBall at a random point above
 * the players and plays a spawn sound there. The static actions give other code hooks for ball
 * pickup, drop and transfer.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using Photon.Pun;
using static UGen;
using UnityEngine;

namespace MiniGame
{
   internal class KeepAway : MiniGameS< KeepAway >
   {
      internal static System.Action< PlayerCharacter > ballPickedUp;
      internal static System.Action< PlayerCharacter > ballDropped;
      internal static System.Action< PlayerCharacter, PlayerCharacter > ballTransferred;
      public static bool sendBallKeptEvent = true;
      
      internal override bool EvaluateEligability()
      {
         return ScoreManager.isKeepAway;
      }

      private void OnEnable()
      {
         // Reset on each enable, so every round starts with the flag set.
         sendBallKeptEvent = true;
         StartCoroutine ( GameLogic() );
      }

      internal static Vector3 GetFlagSpawnPoint()
      {
         // Starts as a flat 8 by 8 box on the first player, so allPlayers must be non-empty, then
         // grows to cover every player before being paired with the build bounds through UGen.Max
         // and UGen.Min.
         Bounds b = new Bounds( PlayerCharacter.allPlayers[ 0 ].tr.position, new Vector3( 8.0f, 0.0f, 8.0f ) );

         foreach ( PlayerCharacter pc in PlayerCharacter.allPlayers )
         {
            b.Encapsulate( pc.tr.position );
         }

         Bounds a = Grid.buildBounds;
         b.SetMinMax( UGen.Max ( b.min, a.min ), UGen.Min ( b.max, a.max ) );

         Vector3 p = new Vector3();
         p.x = Random.Range( b.min.x, b.max.x );
         // Example: with the box top at y 5 and a random 4, the height is 9, lowered to the build
         // bounds' top if that is below 9.
         p.y = Mathf.Min ( Random.Range ( 2.0f, 10.0f ) + b.max.y, a.max.y );
         p.z = Random.Range( b.min.z, b.max.z );

         return p;
      }

      private static void SpawnFlag()
      {
         Vector3 p = GetFlagSpawnPoint();
         PhotonNetwork.Instantiate( "KeepAwayBall", p, Quaternion.identity );
         MasterAudio.PlaySound3DAtVector3AndForget( "BaddieSpawn", p );
      }

      private void OnDisable()
      {
         StopAllCoroutines();
      }

      private IEnumerator GameLogic()
      {
         yield return new WaitForSeconds( 3.0f );
         
         while ( true )
         {
            // Every client runs this loop but only the master spawns, so whichever client becomes
            // master takes over respawning.
            if ( PhotonNetwork.IsMasterClient && SingletonPhotonMonoBehaviour< FlagHandler >.instance == null )
            {
               SpawnFlag();
            }
            
            yield return waitFor1Second;
         }
      }
   }
}
