/*
 * Lists restriction records, each tying a ugid and an action to an allowed flag, start and end
 * strings and reason text, plus an empty update reply.
 */
using Daldatec;

[ResponseGET]
public class PlayerRestrictionsResponse
{
    public Reasons[] reasons;

    public class Reasons
    {
        public int id;
        public int ugid;
        public string action;
        public bool allowed;
        public string started_at;
        public string ended_at;
        public string reason;
        public string note;
    }
}

[ResponsePlayer]
public class UpdateUserRestrictionResponse {}
