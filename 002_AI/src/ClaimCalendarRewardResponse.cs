/*
 * Calendar reward claim reply: the purchased records, each a kind string with an integer quantity.
 */
using UnityEngine;

[ResponseProgression]
public class ClaimCalendarRewardResponse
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
