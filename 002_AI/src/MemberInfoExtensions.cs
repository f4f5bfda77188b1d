/*
 * True only for a property with a setter, public or non-public; any other member gives false.
 */
using System.Reflection;

internal static class MemberInfoExtensions
{
	internal static bool IsPropertyWithSetter(this MemberInfo member)
	{
		return (member as PropertyInfo)?.GetSetMethod(nonPublic: true) != null;
	}
}
