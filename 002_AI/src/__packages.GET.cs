/*
 * Empty GET response types, one per attribute category, each pairing that category's attribute
 * with ResponseGET; AdminUtils uses AdminGET as the response type for its forced ad requests.
 */
using UnityEngine;

[ResponsePlayer]
[ResponseGET]
public class PlayerGET
{
}

[ResponseGame]
[ResponseGET]
public class GameGET
{
}

[ResponseSocial]
[ResponseGET]
public class SocialGET
{
}

[ResponseInventory]
[ResponseGET]
public class InventoryGET
{
}

[ResponseMarketplace]
[ResponseGET]
public class MarketplaceGET
{
}

[ResponseAuth]
[ResponseGET]
public class AuthGET
{
}

[ResponseProgression]
[ResponseGET]
public class ProgressionGET
{
}

[ResponseAdmin]
[ResponseGET]
public class AdminGET
{
}
