/*
 * Defines behavior tree nodes that each return a NodeState when evaluated against a per-agent
 * BehaviorTreeContext. Decorators wrap one child and gate, remap or add side work to its result.
 * Compositors run a list of children as a selector, a sequence or in parallel. Leaves read or
 * write blackboard keys, raise an interrupt or run a delegate. Selector, sequence and service
 * nodes keep their resume index or timer in the context blackboard under a key made from their own
 * hash code, so state persists between evaluations. An interrupt stored under "interrupt" is
 * consumed by the first interruptible node that evaluates while the key is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AI.Core {

    [Serializable]
    public abstract class Node {
        public string NodeName;

        public Node(string name = null) {
            NodeName = name;
        }
        
        /// <summary>
        /// The base returns null; only subclasses that override it can be copied.
        /// </summary>
        public virtual Node Copy() {
            return null;
        }

        /// <summary>
        /// Leaf nodes keep this default and return null, which tells callers the child was not
        /// attached.
        /// </summary>
        public virtual Node AddChild(Node childNode) {
            return null;
        }
        
        public virtual void RemoveChild(Node node) {
        }        

        /// <summary>
        /// Every node goes through this wrapper. If the blackboard holds an "interrupt" string and
        /// this node implements IInterruptibleNode, the key is consumed, HandleInterrupt runs and
        /// the node fails without evaluating its own logic. Later nodes in the same pass therefore
        /// no longer see the interrupt.
        /// </summary>
        public NodeState Evaluate(BehaviorTreeContext context) {
            
            if (context.TryGet<string>("interrupt", out var interrupt) && this is IInterruptibleNode) {
                context.Remove("interrupt");
                HandleInterrupt(context, interrupt);
                return NodeState.Failure;
            }
            
            return DoEvaluate(context);
        }

        protected abstract NodeState DoEvaluate(BehaviorTreeContext context);

        protected virtual void HandleInterrupt(BehaviorTreeContext context, string interrupt) {
            
        }

        /// <summary>
        /// Writes one line per node: dashes equal to the depth, then the name. When a recorded
        /// state exists, the name is wrapped in a Unity rich-text colour tag (green Success, red
        /// Failure, yellow Running, grey otherwise).
        /// </summary>
        public virtual void Dump(StringBuilder sb, int indentLevel = 0, DebugData state = null) {
            
            string name = ToString();

            if (state != null && state.TryGetState(this, out var result)) {
                string color = "grey";
                switch (result) {
                    case NodeState.Success: color = "green"; break;
                    case NodeState.Failure: color = "red"; break;
                    case NodeState.Running: color = "yellow"; break;
                }
                name = $"<color='{color}'>{name}</color>";
            }

            string indent = new string('-', indentLevel);
            
            sb.AppendLine(indent + name);
        }

        public override string ToString() {
            return $"{NodeName} [{GetType().Name}]";
        }
        
        string hash;
        /// <summary>
        /// Lazily caches the instance hash code as a string. Selector, Sequence and Service use it
        /// as their private blackboard key, so their saved state belongs to this node instance.
        /// </summary>
        protected string Hash() {
            if (string.IsNullOrEmpty(hash)) {
                hash = GetHashCode().ToString();
            }

            return hash;
        }

        /// <summary>
        /// Calls and their argument building are removed from builds without UNITY_EDITOR.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        protected void Log(BehaviorTreeContext context, string msg) {
            context.Logger($"[{NodeName}] {msg}");
        }

        [Conditional("UNITY_EDITOR")]
        protected void LogError(BehaviorTreeContext context, string msg) {
            context.ErrorLogger($"[{NodeName}] {msg}");
        }
    }

    public abstract class DecoratorNode : Node {
        [OdinSerialize]
        protected Node Node;

        public DecoratorNode(string name, Node node) : base(name) {
            this.Node = node;
        }

        /// <summary>
        /// A decorator has one slot, so adding a child replaces the current one and returns it.
        /// </summary>
        public override Node AddChild(Node childNode) {
            this.Node = childNode;
            return childNode;
        }
        
        /// <summary>
        /// Clears the slot only when the given node is the current child.
        /// </summary>
        public override void RemoveChild(Node node) {
            if (this.Node == node) {
                this.Node = null;
            }
        }

        public override void Dump(StringBuilder sb, int indentLevel = 0, DebugData state = null) {
            base.Dump(sb, indentLevel, state);
            Node.Dump(sb, indentLevel + 1,state);
        }
    }

    public class InverterNode : DecoratorNode {
        
        public InverterNode(string name, Node node) : base(name, node) {
            
        }

        /// <summary>
        /// Swaps Success and Failure. Running and any other state pass through unchanged, so a
        /// running child keeps the inverter running.
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            var result = Node.Evaluate(context);
            switch (result) {
                case NodeState.Success: return NodeState.Failure;
                case NodeState.Failure: return NodeState.Success;
            }

            return result;
        }
    }

    public class SucceederNode : DecoratorNode {

        public SucceederNode(string name, Node node) : base(name, node) {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            var result = Node.Evaluate(context);
            // Any finished result becomes Success, so a child that fails still lets an enclosing
            // sequence continue.
            return result == NodeState.Running ? result : NodeState.Success;
        }
    }
    
    public class FailerNode : DecoratorNode {

        public FailerNode(string name, Node node) : base(name, node) {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            var result = Node.Evaluate(context);
            // Mirror of SucceederNode: any finished result becomes Failure.
            return result == NodeState.Running ? result : NodeState.Failure;
        }
    }
    
    public abstract class CompositorNode : Node {
        
        [OdinSerialize]
        protected List<Node> Nodes;

        public CompositorNode(string name, List<Node> nodes) : base(name) {
            Nodes = nodes;
        }

        /// <summary>
        /// Returns null without adding when the list is null or already holds the child, so a node
        /// appears at most once among these children.
        /// </summary>
        public override Node AddChild(Node childNode) {
            if (Nodes == null) {
                return null;
            }

            if (Nodes.Contains(childNode)) {
                return null;
            }

            Nodes.Add(childNode);
            return childNode;
        }
        
        public override void RemoveChild(Node node) {
            if (Nodes == null) {
                return;
            }
            // List.Remove drops only the first match and ignores nodes that are not present.
            Nodes.Remove(node);
        }

        public override void Dump(StringBuilder sb, int indentLevel = 0, DebugData state = null) {
            base.Dump(sb, indentLevel, state);
            for (int i = 0; i < Nodes.Count; ++i) {
                var node = Nodes[i];
                node.Dump(sb, indentLevel + 1, state);
            }
        }
    }

    public class SelectorNode : CompositorNode {

        public SelectorNode(string name, List<Node> nodes) : base(name, nodes) {
        }
        public SelectorNode(string name, params Node[] nodes) : base(name, new List<Node>(nodes)) {
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            var key = Hash();
            // GetOrSet stores 0 on the first visit, so the resume index exists in the blackboard
            // from then on.
            int currentIndex = context.GetOrSet(key, 0);
            
            var count = Nodes.Count;
            
            // Starts at the stored index rather than 0. Example with children A, B, C: A fails, B
            // returns Running and index 1 is saved. On the next tick A is skipped and B runs
            // first. If B then succeeds, the key is removed, Success is returned, and the
            // following tick starts at A again.
            for (int i = currentIndex; i < count; ++i) {
                var node = Nodes[i];
            
                var result = node.Evaluate(context);
                
                // If a node is running we want to make sure that we resume from this note next evaluation
                if (result == NodeState.Running) {
                    context.Set(key, i);
                    
                } else {
                    // If node succeeds or fails we default to restart from index 0
                    context.Remove(key);
                    
                    if (result == NodeState.Failure) {
                        // Try next node in the list
                        continue;
                    }
                }
                
                return result;
            }
            
            // Reached when every child from the resume index onward failed, or when the list is
            // empty.
            return NodeState.Failure;
        }
    }

    public class SequenceNode : CompositorNode {

        public SequenceNode(string name, List<Node> nodes) : base(name, nodes) {
        }
        public SequenceNode(string name, params Node[] nodes) : base(name, new List<Node>(nodes)) {
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            var key = Hash();
            int currentIndex = context.GetOrSet(key, 0);

            var count = Nodes.Count;
            // Example with children A, B, C: A succeeds, B returns Running, index 1 is saved and
            // Running is returned. On the next tick A is not re-run. A Failure at any child stores
            // 0, so the whole sequence restarts from A next time.
            for (int i = currentIndex; i < count; ++i) {
                var node = Nodes[i];
                
                var result = node.Evaluate(context);
                
                if (result != NodeState.Success) {
                    
                    // If a node is running we want to make sure that we resume from this note next evaluation
                    currentIndex = result == NodeState.Running ? i : 0;
                    context.Set(key, currentIndex);
                    
                    return result;
                }
            }
            
            // If all nodes succeed we default to restart from index 0
            context.Set(key, 0);
            
            // An empty list also lands here and succeeds.
            return NodeState.Success;
        }
    }

    public class ParallelNode : CompositorNode {

        public enum FailureStrategy {
            Continue = 0,
            Stop = 1,
        }

        [OdinSerialize]
        protected readonly FailureStrategy failureStrategy;

        public ParallelNode(string name, FailureStrategy failureStrategy, List<Node> nodes) : base(name, nodes) {
            this.failureStrategy = failureStrategy;
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {

            bool isRunning = false;
            var count = Nodes.Count;
            
            // Every child runs on every evaluation; no resume index is kept.
            for (int i = 0; i < count; ++i) {
                var node = Nodes[i];
                
                var result = node.Evaluate(context);

                // With Stop, the first failure returns at once and later children are not
                // evaluated in this pass. With Continue, failures are ignored: three failing
                // children yield Success, while one Running child among them yields Running.
                if (result == NodeState.Failure && failureStrategy == FailureStrategy.Stop) {
                    return NodeState.Failure;
                }

                if (result == NodeState.Running) {
                    isRunning = true;
                }
            }

            if (isRunning) {
                return NodeState.Running;
            }
            
            return NodeState.Success;
        }
    }

    public class SubtreeNode : Node {

        public BehaviorTree Subtree;

        public SubtreeNode(string name) : base(name) {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            if (Subtree == null) {
                context.ErrorLogger($"[{NodeName}] Subtree is not set.");
                return NodeState.Failure;
            }
            // BehaviorTree.Evaluate also removes "interrupt" and clears collisions and events.
            // Nodes evaluated after this subtree in the same parent pass see that data already
            // cleared.
            return Subtree.Evaluate(context);
        }
    }
    
    public class BlackboardConditionNode<T> : DecoratorNode {

        [OdinSerialize]
        protected string key;

        [OdinSerialize]
        protected Operator op;

        [OdinSerialize]
        protected T targetValue;

        public BlackboardConditionNode(string name, string key, Operator op, T targetValue, Node node) : base(name, node) {

            this.key = key;
            this.op = op;
            this.targetValue = targetValue;
        }

        /// <summary>
        /// Used for IsSet and IsNotSet checks, which never read targetValue, so it keeps its
        /// default.
        /// </summary>
        public BlackboardConditionNode(string name, string key, Operator op, Node node) : base(name, node) {

            this.key = key;
            this.op = op;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            // A missing key runs the child only for IsNotSet. If the key is present, IsNotSet
            // falls through to the comparison, where no case matches, so the node fails.
            if (!context.TryGet<T>(key, out T value)) {
                if (op == Operator.IsNotSet) {
                    return Node.Evaluate(context);
                }
                return NodeState.Failure;
            }

            if (op == Operator.IsSet) {
                return Node.Evaluate(context);
            }

            bool shouldRun = false;

            // A null value is not IComparable and takes the equality-only path.
            if (value is IComparable) {
                shouldRun = EvaluateCondition(value);
            } else {
                shouldRun = EvaluateConditionNonComparable(value);
            }
            
            if (shouldRun) {
                return Node.Evaluate(context);
            }

            return NodeState.Failure;
        }

        protected bool EvaluateCondition(T value) {

            // Comparer<T>.Default gives a negative, zero or positive result. For example, value 3
            // with GreaterThan 5 gives a negative result, so the child is not run.
            int result = Comparer<T>.Default.Compare(value, targetValue);

            switch (op) {
                case Operator.Equal: return result == 0;
                case Operator.LessThan: return result < 0;
                case Operator.LessThanEqual: return result <= 0;
                case Operator.GreaterThan: return result > 0;
                case Operator.GreaterThanEqual: return result >= 0;
            }

            return false;
        }

        /// <summary>
        /// Without an ordering, only Equal can pass; every other operator yields false.
        /// </summary>
        protected bool EvaluateConditionNonComparable(T value) {
            
            switch (op) {
                case Operator.Equal: return Equals(value, targetValue);
            }

            return false;
        }
    }

    public class ConditionNode : DecoratorNode {

        [OdinSerialize]
        protected Func<BehaviorTreeContext, bool> condition;

        public ConditionNode(string name, Func<BehaviorTreeContext, bool> condition, Node node) : base(name, node) {
            this.condition = condition;
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {

            // When the predicate returns false, the child is not evaluated and the node fails.
            if (condition(context)) {
                return Node.Evaluate(context);
            }

            return NodeState.Failure;
        }
    }

    public class SetBlackboardProperty<T> : Node {

        [OdinSerialize]
        private readonly string key;

        [OdinSerialize]
        private readonly T value;

        public SetBlackboardProperty(string name, string key, T value) : base(name) {
            
            this.key = key;
            this.value = value;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            // Overwrites any existing value and always succeeds.
            context.Set(key, value);

            return NodeState.Success;
        }
    }

    public class UnsetBlackboardProperty : Node {

        [OdinSerialize]
        private string key;

        public UnsetBlackboardProperty(string name, string key) : base(name) {
            
            this.key = key;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            // Succeeds even when the key was never set.
            context.Remove(key);

            return NodeState.Success;
        }
    }
    
    public class SetInterrupt : Node {

        public SetInterrupt(string name) : base(name) {
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            // Stores this node's name as the interrupt. The next interruptible node to evaluate
            // consumes it and receives the name in HandleInterrupt.
            context.Set("interrupt", NodeName);

            return NodeState.Success;
        }
    }
    
    public class ServiceNode : DecoratorNode {
        [OdinSerialize]
        protected float interval;

        [OdinSerialize]
        protected Node service;

        public ServiceNode(string name, float interval, Node service, Node node) : base(name, node) {
            this.interval = interval;
            this.service = service;
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            
            var key = Hash();
            
            float time = Time.time;

            // On the first visit the timer is set one interval ahead, so the service does not run
            // immediately. With interval 0.5 and a first visit at time 10, nextTime is 10.5.
            if (!context.TryGet(key, out float nextTime)) {
                nextTime = context.Set(key, time + interval);
            }

            // Rescheduling counts from the current time, not from nextTime. A visit at 10.6 runs
            // the service and sets the next run for 11.1. The service's own result is ignored.
            if (time >= nextTime) {
                
                service.Evaluate(context);
                context.Set(key, time + interval);
            }
            
            return Node.Evaluate(context);
        }

        public override void Dump(StringBuilder sb, int indentLevel = 0, DebugData state = null) {
            base.Dump(sb, indentLevel, state);
            // The service line is printed after the child's subtree, at the same depth as the
            // child.
            service.Dump(sb, indentLevel + 1, state);
        }
    }

    public class ActionNode : Node {
        
        [OdinSerialize]
        protected Action<BehaviorTreeContext> action;

        public ActionNode(string name, Action<BehaviorTreeContext> action) : base(name) {
            this.action = action;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context) {
            // Always reports Success once the delegate returns; an exception from the delegate
            // propagates to the caller.
            action(context);

            return NodeState.Success;
        }
    }

    public class EventConditionNode : DecoratorNode {
        [OdinSerialize]
        protected BehaviorTreeEvent e;

        public EventConditionNode(string name, BehaviorTreeEvent e, Node node) : base(name, node) {
            this.e = e;
        }
        protected override NodeState DoEvaluate(BehaviorTreeContext context) {

            // Passes only when the event was raised since the last clear. BehaviorTree.Evaluate
            // clears all events after each pass.
            if (context.GetEvent(e)) {
                return Node.Evaluate(context);
            }

            return NodeState.Failure;
        }
    }
}
