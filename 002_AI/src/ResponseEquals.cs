/*
 * Declares marker attributes without members, each allowed on classes and structs, which the
 * response types here combine; FriendsListResponse, for example, carries ResponseGET,
 * ResponseFastParse and ResponseSocial. Having no members, they convey information only by being
 * present.
 */
using System;
using UnityEngine;

/// <summary>
/// Inherited = false, so a subclass of a marked type does not report ResponseFastParse; all the
/// other attributes keep the default Inherited = true.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public class ResponseFastParse : Attribute
{
}

/// <summary>
/// AllowMultiple stays at its default of false for every attribute here, so each can appear at most
/// once per type.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseGET : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseDELETE : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponsePURGE : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseAuth : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseEmail : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseGame : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseInventory : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseMarketplace : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponsePlayer : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseProgression : Attribute
{
}

/// <summary>
/// V1 and V2 variants are separate types, so a check for ResponseSocial or ResponseProgression does
/// not match them.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseProgressionV1 : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseSocial : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseSocialV1 : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseSocialV2 : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseAdmin : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ResponseGameV1 : Attribute
{
}
