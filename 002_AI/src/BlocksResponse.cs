/*
 * Holds a deserialized block inventory reply in which blocks and groups share one record struct,
 * and stats pair an id with a gizmo stats config. Nullable counts on each record are read through
 * accessors that turn a missing value into -1.
 */
using System;
using Daldatec;

[Serializable]
[ResponseGET]
[ResponseInventory]
public class BlocksResponse
{
    public BlockRecord[] blocks;
    public BlockRecord[] groups;
    public StatsBlockRecord[] stats;
    
    [Serializable]
    public struct BlockRecord
    {
        public string id;
        public string group;
        public string sku;
        public ContentResponse content;
        public int ff_unlock;
        public int ff_grant;
        public int sort;
        public int cards;
        public int cards_required;
        public int card_cost;

        public BlockRecordMeta meta;
        public BlockRecordMeta dummy;

        public int? available;
        public int? quantity;

        /// <summary>
        /// A null available or quantity reads as -1, so callers can tell an absent count from a
        /// real zero.
        /// </summary>
        public int Available => available ?? -1;
        public int Quantity => quantity ?? -1;
    }

    [Serializable]
    public class BlockRecordMeta
    {
        public int[] Durability;
        public int[] Mass;
    }

    [Serializable]
    public struct StatsBlockRecord
    {
        public string id;
        public GizmoStatsBlockRecord config;
    }
}
