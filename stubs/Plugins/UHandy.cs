// Stand-in for the UHandy inspector helpers: the ReadOnly marker the game puts on serialized members (editor display only).
using System;
using UnityEngine;

namespace UHandy
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : PropertyAttribute { }
}
