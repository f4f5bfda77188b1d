/*
 * Gives each minigame subclass its own typed static instance, set in Awake and cleared on destroy.
 * isActive reads that instance, so it needs a live one.
 */
namespace MiniGame
{
   internal abstract class MiniGameS< T > : MiniGame where T : MiniGameS< T >
   {
      internal static T instance;

      internal override void Awake()
      {
         base.Awake();
         instance = ( T )this;
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();
         instance = null;
      }

      internal static bool isActive => instance.enabled;
   }
}
