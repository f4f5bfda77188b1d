/*
 * Declares IsUnmanagedAttribute, which C# uses to record an unmanaged generic constraint. It can
 * be placed on types, members, parameters, return values and generic parameters, and because
 * Inherited is false, derived types do not pick it up.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, Inherited = false)]
    internal sealed class IsUnmanagedAttribute : Attribute
    {
    }
}
