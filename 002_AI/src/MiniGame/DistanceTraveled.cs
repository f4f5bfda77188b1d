/*
 * Declares a MiniGameS singleton that keeps a per-player Record of accumulated distance and last
 * seen position in a PlayersVar.
 */
using UnityEngine;


namespace MiniGame
{
   internal class DistanceTraveled : MiniGameS< DistanceTraveled >
   {
      private struct Record
      {
         public float distance;
         public Vector3 lastPosition;
      }

      private readonly PlayersVar< Record > distance = new PlayersVar< Record >();
      
      private void OnEnable()
      {
      }
   }
}
