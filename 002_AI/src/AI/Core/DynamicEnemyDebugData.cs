/*
 * Holds the tree asset and the per-agent state that its nodes read and write.
 * BehaviorTree.Evaluate runs the root against a BehaviorTreeContext, then drops any unconsumed
 * interrupt and the per-pass collisions and events, while blackboard entries such as node resume
 * indices persist. The context stores values in an untyped blackboard and exposes an EventMonitor
 * for per-pass flags, a HateList of accumulated damage by player id, and editor-only DebugData
 * that Node.Dump uses to colour its output.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AI.Core {
    
    public class BehaviorTree : UGenBaseScriptableObject<BehaviorTree>	{
        public Node Root;

        public BehaviorTree(string debug, BehaviorTree defaultType) : base(debug, defaultType) {

        }

        public NodeState Evaluate(BehaviorTreeContext context) {
            // Cleanup happens only after the root returns. Anything raised or left unconsumed
            // during this pass is visible for the rest of the pass and gone before the next one.
            NodeState state = Root.Evaluate(context);
            
            // Cleanup context
            context.Remove("interrupt");
            context.ClearTransientData();
            
            return state;
        }

        public string Dump(DebugData state = null) {
            var sb = u.Pool<System.Text.StringBuilder>.Alloc();
            
            Root.Dump(sb, 0, state);
            
            // The text is taken before the Free call, which is given the builder.
            string output = sb.ToString();
            u.PoolExtensions.Free(sb, 4096);

            return output;
        }
    }

    public class BehaviorTreeContext {
        [HideInInspector]
        public IMotionController Agent;

        [HideInInspector]
        public AgentController Source;

        [HideInInspector]
        public System.Action<string> Logger;

        [HideInInspector]
        public System.Action<string> ErrorLogger;

        public DebugData DebugData => debugData;

        /////////
        // Collisions (e.g. Projectiles)
        ///////
        [HideInInspector]
        public readonly List<int> Collisions = new List<int>();

        /////////
        // Hate
        ///////
        [HideInInspector]
        public readonly HateList HateList = new HateList();

        private readonly EventMonitor eventMonitor = new EventMonitor();
        private readonly DebugData debugData = new DebugData();

        /////////
        // Blackboard
        ///////
        [Sirenix.OdinInspector.ShowInInspector]
        private readonly Dictionary<string, object> blackboard = new Dictionary<string, object>();

        /// <summary>
        /// Values are stored as object and cast back, so a key must be read with the type it was
        /// stored as. A float read as int throws InvalidCastException.
        /// </summary>
        public bool TryGet<T>(string key, out T value) {
            if (blackboard.TryGetValue(key, out object objValue)) {
                value = (T) objValue;
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Unlike GetOrDefault, a miss writes the default into the blackboard, so ContainsKey is
        /// true afterwards.
        /// </summary>
        public T GetOrSet<T>(string key, T defaultValue) {
            if (!blackboard.TryGetValue(key, out object objValue)) {
                blackboard.Add(key, defaultValue);
                return defaultValue;
            }

            return (T) objValue;
        }

        public T GetOrDefault<T>(string key, T defaultValue) {
            if (!blackboard.TryGetValue(key, out object objValue)) {
                return defaultValue;
            }

            return (T) objValue;
        }

        /// <summary>
        /// Returns the stored value so callers can assign and store in one expression, as
        /// ServiceNode does with its timer.
        /// </summary>
        public T Set<T>(string key, T value) {
            blackboard[key] = value;
            return value;
        }

        public bool Remove(string key) {
            return blackboard.Remove(key);
        }

        public bool ContainsKey(string key) {
            return blackboard.ContainsKey(key);
        }

        public void RaiseEvent(BehaviorTreeEvent e) {
            eventMonitor.RaiseEvent(e);
        }

        public bool GetEvent(BehaviorTreeEvent e) {
            return eventMonitor.GetEvent(e);
        }
        
        /// <summary>
        /// Full reset including the blackboard. ClearTransientData leaves the blackboard intact so
        /// resume indices and timers survive between passes.
        /// </summary>
        public void Clear() {

            blackboard.Clear();
            eventMonitor.Clear();
            Collisions.Clear();
        }

        public void ClearTransientData() {
            Collisions.Clear();
            eventMonitor.Clear();
        }

        /// <summary>
        /// These debug calls compile away outside the editor, so DebugData stays empty in player
        /// builds.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void ClearDebugData() {
            debugData.Clear();
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void AddDebugState(Node nodeKey, NodeState value) {
            debugData.AddState(nodeKey, value);
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void AddDebugData<T>(Node nodeKey, T value) {
            debugData.AddData(nodeKey, value);
        }
    }
    
    public class DebugData {
        
        public readonly Dictionary<Node, NodeState> NodeStates = new Dictionary<Node, NodeState>();
        public readonly Dictionary<Node, object> AdditionalData = new Dictionary<Node, object>();

        public void AddState(Node key, NodeState value) {
            
            NodeStates[key] = value;
        }

        /// <summary>
        /// On a miss it returns false and sets state to Success; callers must check the return
        /// value rather than the state.
        /// </summary>
        public bool TryGetState(Node key, out NodeState state) {
            
            if (NodeStates.TryGetValue(key, out state)) {
                return true;
            }
                        
            state = NodeState.Success;
            return false;
        }

        public void AddData<T>(Node key, T value) {
            
            AdditionalData[key] = value;
        }
        
        public void Clear() {
            NodeStates.Clear();
            AdditionalData.Clear();
        }
    }
    
    public class EventMonitor {

        private Dictionary<BehaviorTreeEvent, bool> events = new();

        public void RaiseEvent(BehaviorTreeEvent e) {
            events[e] = true;
        }
        
        /// <summary>
        /// Sets an already-known event to false but keeps its key; an unknown event stays absent.
        /// </summary>
        public void ClearEvent(BehaviorTreeEvent e) {
            if (events.ContainsKey(e)) {
                events[e] = false;
            }
        }

        /// <summary>
        /// An event that was never raised reads as false.
        /// </summary>
        public bool GetEvent(BehaviorTreeEvent e) {
            if (!events.TryGetValue(e, out bool result)) {
                result = false;
            }
            return result;
        }

        public void Clear() {
            events.Clear();
        }
    }

    public class HateList {
        
        protected readonly Dictionary<int, float> DamageMap = new Dictionary<int, float>();

        /// <summary>
        /// Damage accumulates per player id. Hits of 10 and 5 from the same player give 15, and a
        /// negative amount lowers the total.
        /// </summary>
        public void UpdateHate(int playerID, float damage) {
            if (DamageMap.ContainsKey(playerID)) {
                DamageMap[playerID] += damage;
            } else {
                DamageMap[playerID] = damage;
            }
        }

        /// <summary>
        /// A player with no recorded damage has hate 0.
        /// </summary>
        public float GetHate(int playerID) {
            if (DamageMap.TryGetValue(playerID, out float result)) {
                return result;
            }
            return 0;
        }
    }
}
