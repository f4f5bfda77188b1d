/*
 * Exercises the behaviour-tree node library against the engine's simulated clock. Each test builds
 * node trees, ticks them with a BehaviorTreeContext that carries blackboard keys, events and
 * interrupts between ticks, and advances time with EngineHost.Step or RunFor so delays and
 * services can finish. The Tick helper wraps a root in a fresh tree on every call, while the first
 * test keeps one tree across ticks so that resumption can be observed. Ok is a no-op action, which
 * the asserts treat as success, and Fail is its inversion.
 */
using System.Collections.Generic;
using AI.Actions;
using AI.Core;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    public class A1_BehaviorTreeTests : EngineTest
    {
        /// <summary>
        /// Node instances passed in more than once, such as wait below, are reused across these
        /// throwaway trees.
        /// </summary>
        static NodeState Tick(Node root, BehaviorTreeContext c) => new BehaviorTree("t", null) { Root = root }.Evaluate(c);
        static Node Ok(string n = "Ok") => new ActionNode(n, _ => { });
        static Node Fail(string n = "No") => new InverterNode(n, Ok());

        [Fact]
        public void A1_BehaviourTreeEngineRunsItsNodes()
        {
            int ran = 0;
            // With no Attacked event, the first branch fails and the selector falls to the
            // sequence. That sequence sets hp to 5, passes hp < 10 (running Count once), then
            // waits 0.5 s before removing hp.
            var root = new SelectorNode("Root",
                new EventConditionNode("Hit?", BehaviorTreeEvent.Attacked, new SetBlackboardProperty<string>("Flee", "mode", "flee")),
                new SequenceNode("Seq",
                    new SetBlackboardProperty<int>("SetHp", "hp", 5),
                    new BlackboardConditionNode<int>("Low?", "hp", Operator.LessThan, 10, new ActionNode("Count", _ => ran++)),
                    new Delay("Wait", 0.5f),
                    new UnsetBlackboardProperty("Unset", "hp")));
            var tree = new BehaviorTree("t", null) { Root = root };
            var c = new BehaviorTreeContext();
            Assert.Equal(NodeState.Running, tree.Evaluate(c));
            // Five steps leave the 0.5 s delay unfinished, as the Running assert below shows.
            EngineHost.Step(5);
            Assert.Equal(NodeState.Running, tree.Evaluate(c));
            Assert.Equal(1, ran); // resumed at the delay, earlier children not re-run
            // Past 0.5 s, the sequence finishes by unsetting "hp".
            EngineHost.RunFor(0.6f);
            Assert.Equal(NodeState.Success, tree.Evaluate(c));
            Assert.False(c.ContainsKey("hp"));
            // The event lets the first branch write "flee" and succeed, so the sequence is not
            // reached and ran stays 1.
            c.RaiseEvent(BehaviorTreeEvent.Attacked);
            Assert.Equal(NodeState.Success, tree.Evaluate(c));
            Assert.Equal("flee", c.GetOrDefault("mode", ""));
            Assert.False(c.GetEvent(BehaviorTreeEvent.Attacked)); // events last one tick
            Assert.Equal(1, ran);
            // The dump marks depth with one dash per level, followed by the node's name and its
            // type in brackets.
            var dump = tree.Dump();
            Assert.Contains("-Seq [SequenceNode]", dump);
            Assert.Contains("--Wait [Delay]", dump);
        }

        [Fact]
        public void A1_DecoratorsParallelAndConditions()
        {
            var c = new BehaviorTreeContext();
            // One 10 s delay is shared by the trees below; no time passes between these ticks, so
            // it keeps reporting Running.
            var wait = new Delay("W", 10f);
            Assert.Equal(NodeState.Running, Tick(new InverterNode("I", wait), c));
            Assert.Equal(NodeState.Running, Tick(new SucceederNode("S", wait), c));
            Assert.Equal(NodeState.Success, Tick(new SucceederNode("S", Fail()), c));
            Assert.Equal(NodeState.Failure, Tick(new FailerNode("F", Ok()), c));
            // Continue reports the still-running delay despite the failed child; Stop fails as
            // soon as one child fails.
            Assert.Equal(NodeState.Running, Tick(new ParallelNode("P", ParallelNode.FailureStrategy.Continue, new List<Node> { Fail(), wait }), c));
            Assert.Equal(NodeState.Failure, Tick(new ParallelNode("P", ParallelNode.FailureStrategy.Stop, new List<Node> { Fail(), wait }), c));
            Assert.Equal(NodeState.Failure, Tick(new SelectorNode("Empty"), c));
            // IsNotSet passes for a missing key; a comparison such as GreaterThan on a missing key
            // fails.
            Assert.Equal(NodeState.Success, Tick(new BlackboardConditionNode<int>("Unset?", "none", Operator.IsNotSet, Ok()), c));
            Assert.Equal(NodeState.Failure, Tick(new BlackboardConditionNode<int>("Gt?", "none", Operator.GreaterThan, 1, Ok()), c));
            c.Set("pos", new Vector2(1, 2));
            Assert.Equal(NodeState.Success, Tick(new BlackboardConditionNode<Vector2>("Eq?", "pos", Operator.Equal, new Vector2(1, 2), Ok()), c));
            Assert.Equal(NodeState.Failure, Tick(new ConditionNode("C", _ => false, Ok()), c));
        }

        [Fact]
        public void A1_InterruptsServicesSubtreesAndRandomChildren()
        {
            var errors = new List<string>();
            var c = new BehaviorTreeContext { ErrorLogger = errors.Add };
            var rd = new RandomDelay("RD", 5f, 6f);
            var seq = new SequenceNode("Seq", new SetInterrupt("stop"), rd);
            // The interruptible delay fails on the pending interrupt, and the "interrupt" key is
            // gone afterwards.
            Assert.Equal(NodeState.Failure, Tick(seq, c)); // the interruptible delay fails and consumes the interrupt
            Assert.False(c.ContainsKey("interrupt"));
            Assert.Equal(NodeState.Running, Tick(rd, c));

            int serviced = 0;
            var svc = new ServiceNode("Svc", 0.5f, new ActionNode("S", _ => serviced++), Ok());
            Assert.Equal(NodeState.Success, Tick(svc, c));
            // The service runs its child only once 0.5 s have passed; the Ok child alone decides
            // the result.
            Assert.Equal(0, serviced); // first tick only schedules
            EngineHost.RunFor(0.6f);
            Tick(svc, c);
            Assert.Equal(1, serviced);

            Assert.Equal(NodeState.Failure, Tick(new SubtreeNode("Sub"), c));
            Assert.Single(errors); // a subtree that is not set is reported
            var sub = new SubtreeNode("Sub") { Subtree = new BehaviorTree("s", null) { Root = Ok() } };
            Assert.Equal(NodeState.Success, Tick(sub, c));

            // A fixed seed makes the 40 random picks repeatable, so both children appear on every
            // run.
            Random.InitState(3);
            var picked = new List<string>();
            var rc = new RandomChild("RC", new List<Node> { new ActionNode("a", _ => picked.Add("a")), new ActionNode("b", _ => picked.Add("b")) });
            for (int i = 0; i < 40; i++) Tick(rc, c);
            Assert.Contains("a", picked);
            Assert.Contains("b", picked);
            int second = 0;
            // Weights 0 and 1 mean the failing first child is never picked, so every tick succeeds
            // through the second.
            var wr = new WeightedRandomChild("WR", new List<Node> { Fail(), new ActionNode("b", _ => second++) }, new List<float> { 0f, 1f });
            for (int i = 0; i < 10; i++) Assert.Equal(NodeState.Success, Tick(wr, c));
            Assert.Equal(10, second);
            Assert.Equal(NodeState.Failure, Tick(new RandomChance("Never", 0f, Ok()), c));
        }
    }
}
