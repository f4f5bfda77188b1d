/*
 * Class-only attribute that tags a type with a behavior tree name and a byte tier.
 */
using System;

namespace AI.Core.Attributes {
    [AttributeUsage(AttributeTargets.Class)]
    public class BehaviorTreeAttribute : Attribute {
        public string Name;
        public byte Tier;
        public BehaviorTreeAttribute(string name, byte tier) {
            Name = name;
            Tier = tier;
        }
    }
}
