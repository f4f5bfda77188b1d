/*
 * Empty POST response types, one per attribute category and without ResponseGET; AdminUtils sends
 * its block grant typed as AdminPOST.
 */
using UnityEngine;

[ResponsePlayer]
public class PlayerPOST
{
}

[ResponseGame]
public class GamePOST
{
}

[ResponseSocial]
public class SocialPOST
{
}

[ResponseInventory]
public class InventoryPOST
{
}

[ResponseMarketplace]
public class MarketplacePOST
{
}

[ResponseAuth]
public class AuthPOST
{
}

[ResponseProgression]
public class ProgressionPOST
{
}

[ResponseAdmin]
public class AdminPOST
{
}
