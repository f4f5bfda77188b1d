/*
 * Shows or hides a list of GameObjects as one group. SetState(true) turns each item on unless one
 * of its flags matches the current game state. SetState(false) turns items off except those marked
 * disallowHide. Either way, the matching activate or deactivate event fires. The UE_ methods are
 * entry points for UnityEvent wiring, and Start hooks the events to the construction controller's
 * build-control visibility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UI.Generic.Collections
{
    internal sealed class VisibilityControlledList : MonoBehaviour
   {
      /// <summary>
      /// When the list is shown, each flag can only keep its item hidden. disallowHide matters only
      /// when the list hides.
      /// </summary>
      [Serializable]
      private class Item
      {
         [SerializeField]
         internal GameObject gameObject;
         [SerializeField]
         internal bool disallowHide, hideInBuildMode, hideInPersonalDaldatec, showOnlyInPersonalDaldatec, hideInOvermap, hideIfNotAdmin;
         [SerializeField]
         internal bool isLockable;
         [SerializeField]
         internal bool forceHide;
         [SerializeField] internal bool hideInConstructionPlay;
         [SerializeField]
         internal int hideUntilForceFactorLevel;
         [SerializeField]
         internal bool hideDuringNux, hideBeforeNUXPlay;
      }
      [SerializeField]
      private bool _state;
      [SerializeField]
      private UnityEvent _onActivate, _onDeactivate;
      [SerializeField]
      private List<Item> _items;
   
      private void Awake()
      {
         // Applies the serialized state at load. The events fired here run before Start adds the
         // controller listeners, so only inspector listeners see this first call.
         SetState(_state);
      }
   
      private void Start()
      {
         // Removing before adding keeps each runtime listener from being registered twice. The
         // controller instance must exist by Start.
         _onActivate.RemoveListener( SingleMonoBehaviour< MobileConstructionController >.instance.SetBuildControlsNotSoVisible );
         _onActivate.AddListener( SingleMonoBehaviour< MobileConstructionController >.instance.SetBuildControlsNotSoVisible );
         _onDeactivate.RemoveListener( SingleMonoBehaviour< MobileConstructionController >.instance.SetBuildControlsVisible );
         _onDeactivate.AddListener( SingleMonoBehaviour< MobileConstructionController >.instance.SetBuildControlsVisible );
      }

      public void UE_Toggle()
      {
         _state = ! _state;
         UGen.GALogEvent("QMenu_Tapped", AnalyticsEventFlags.None);
         SetState( _state );

         if ( _state )
         {
            _onActivate.Invoke();
         }
         else
         {
            _onDeactivate.Invoke();
         }
      }

      public void UE_SetState( bool state )
      {
         SetState(state);
      }
      
      /// <summary>
      /// Objects that are not in the list are ignored. The flag affects only later hides and leaves
      /// current visibility as it is.
      /// </summary>
      public void UE_SetAllowHide( GameObject gameObject )
      {
         Item item = _items.Find( i => i.gameObject == gameObject );

         if ( item == null )
         {
            return;
         }
         
         item.disallowHide = false;
      }

      public void UE_SetDisallowHide( GameObject gameObject )
      {
         Item item = _items.Find( i => i.gameObject == gameObject );

         if ( item == null )
         {
            return;
         }
         
         item.disallowHide = true;
      }
      
      internal void SetState(bool state)
      {
         _state = state;
         
         foreach ( Item item in _items )
         {
            if ( state )
            {
               // finalState starts true and every later check can only lower it, so any matching
               // rule hides the item.
               bool finalState = state;
               
               // show only in personal daldatec
               if ( item.showOnlyInPersonalDaldatec && NetworkManager.isPersonalDaldatec )
               {
                  finalState = true;
               }
               else if ( item.showOnlyInPersonalDaldatec )
               {
                  finalState = false;
               }

               // Every branch of this chain sets false, so matching any one of its conditions
               // hides the item.
               if ( item.hideInOvermap && OvermapManager.IsOverMapVisible ) // this goes first because enable in personal daldatec might not need to be what is set here
               {
                  finalState = false;
               }
               else if ( item.hideInPersonalDaldatec && NetworkManager.isPersonalDaldatec )
               {
                  finalState = false;
               }
               else if ( item.hideInBuildMode && GameStateManager.gameState == GameState.construction )
               {
                  finalState = false;
               }
               else if ( GameStateManager.IsBuildOutpost && item.hideInConstructionPlay )
               {
                  finalState = false;
               }

               if ( item.hideIfNotAdmin && ! LoginManager.isAdmin )
               {
                  finalState = false;
               }

               if ( item.hideUntilForceFactorLevel != 0 )
               {
                  // Example: hideUntilForceFactorLevel 3 needs PlayerLevel above 2, so the item
                  // appears from level 3 on, unless an earlier rule already hid it.
                  finalState = finalState && ProgressionDataManager.PlayerLevel > item.hideUntilForceFactorLevel - 1;
               }
               
               if ( item.forceHide )
               {
                  finalState = false;
               }

               if ( item.hideDuringNux && NUXManager.instance.isActive )
               {
                  finalState = false;
               }
               
               // Applies only while NUX is active with a target step before play. Outside NUX, or
               // from play onward, this rule does nothing.
               if ( item.hideBeforeNUXPlay && NUXManager.instance.isActive && NUXManager.instance.target < NUXStep.play )
               {
                  finalState = false;
               }

               item.gameObject.SetActive( finalState );
            }
            else
            {
               // Items marked disallowHide keep whatever visibility they had when the list hides.
               if ( ! item.disallowHide )
               {
                  item.gameObject.SetActive( false );
               }
            }
         }

         // These events fire on every SetState, including repeated calls with the same state.
         if ( _state )
         {
            _onActivate.Invoke();
         }
         else
         {
            _onDeactivate.Invoke();
         }
      }
   }
}
