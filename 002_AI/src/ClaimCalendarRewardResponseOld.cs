/*
 * Same shape as ClaimCalendarRewardResponse, but this type carries no response attribute.
 */
using UnityEngine;
public class ClaimCalendarRewardResponseOld
{
    public Purchased purchased;
    public class Purchased
    {
        public Records[] records;
        public class Records
        {
            public string kind;
            public int quantity;
        }
    }

}
