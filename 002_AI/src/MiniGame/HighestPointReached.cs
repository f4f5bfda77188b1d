/*
 * On every physics step, compares each player's current y position with the value stored for that
 * player and writes the larger one back into the entry that Get returns.
 */
using UnityEngine;


namespace MiniGame
{
   internal class HighestPointReached : MiniGameS< HighestPointReached >
   {
      private readonly PlayersVar< float > height = new PlayersVar< float >();

      private void FixedUpdate()
      {
         foreach ( PlayerCharacter pc in PlayerCharacter.allPlayers )
         {
            float yPos = pc.tr.position.y;
            PlayerAndVar< float > v = height.Get( pc );

            v.v = Mathf.Max( yPos, v.v );
         }
      }
   }
}
