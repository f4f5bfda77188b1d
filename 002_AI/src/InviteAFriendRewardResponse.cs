/*
 * Invite-a-friend reward list, each reward with its id, invite count and sku number.
 */
using UnityEngine;

[ResponseGET]
[ResponseGame]
public class InviteAFriendRewardResponse
{
    public Reward[] rewards;

    public class Reward
    {
        public int id;

        public int invites;
        
        public int sku;
    }
}
