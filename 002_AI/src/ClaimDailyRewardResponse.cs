/*
 * Daily reward claim reply listing purchased records as kind and quantity pairs.
 */
using UnityEngine;

[ResponseProgression]
public class ClaimDailyRewardResponse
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
