/*
 * Friends reply grouping players into blocked, friends, requests and outgoing arrays, each entry
 * carrying a ugid, name and avatar.
 */
using System;

[Serializable]
[ResponseGET]
[ResponseFastParse]
[ResponseSocial]
public class FriendsListResponse
{
    public Friend[] blocked;
    public Friend[] friends;
    public Friend[] requests;
    public Friend[] outgoing;

    [Serializable]
    public struct Friend
    {
        public int ugid;
        public string name;
        public string avatar;
    }
}
