using UnityEngine;
namespace AI.Core
{
    /// <summary>
    /// Running means the node has not finished yet.
    /// </summary>
    public enum NodeState
    {
        Success,
        Failure,
        Running
    }
    public enum Operator
    {
        Equal,
        LessThan,
        LessThanEqual,
        GreaterThan,
        GreaterThanEqual,
        /// <summary>
        /// IsSet and IsNotSet take no operand to compare.
        /// </summary>
        IsSet,
        IsNotSet,
        // Older names the trees use: flags are set when true and cleared when false.
        IsTrue = IsSet, IsFalse = IsNotSet, IsEqual = Equal
    }

}
