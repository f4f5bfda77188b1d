/*
 * Holds one build palette's title, flags and icon, and returns its block groups in display order.
 * Each read of SortedBlockGroupList rebuilds the list from blockGroupList and skips null slots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Build/Block Palette")]
public class BlockPalette : ScriptableObject
{
    public string title;
    [TextArea(3, 3)]
    public string category;
    public bool adminOnly;
    public bool hideFromProd; 
    public Sprite icon;
    public List<BlockGroup> blockGroupList;
    private List<BlockGroup> sortedBlockGroupList;

    public List<BlockGroup> SortedBlockGroupList
    {
        get
        {
            SortBlockGroupList();
            return sortedBlockGroupList;
        }
    }
    private void SortBlockGroupList()
    {
        sortedBlockGroupList = new List<BlockGroup>();

        for (int i = 0; i < blockGroupList.Count; i++)
        {
            if (blockGroupList[i] == null)
            {
                Debug.LogError("Missing BlockData in BlockPalette blockGroupList! <" + category + ">");
                continue;
            }
            sortedBlockGroupList.Add(blockGroupList[i]);
        }

        // The first pass orders by owned, unlock level, price, manual sort and then id. LINQ
        // OrderBy is stable, so the second pass only lifts groups with IsWheelForSorting 0 to the
        // front and keeps the first pass's order within each half.
        sortedBlockGroupList = sortedBlockGroupList.OrderBy(x => x.OwnedStatusForSorting)
                  .ThenBy(x => x.UnlockLevelForSorting)
                  .ThenBy(x => x.PriceForSorting)
                  .ThenBy(x => x.SortForSorting)
                 .ThenBy(x => x.FriendlyId)
                  .ToList();

        //Yes two sorts. do not remove this.
        sortedBlockGroupList = sortedBlockGroupList
                    .OrderBy(x => x.IsWheelForSorting)
                    .ToList();
    }

   
    
}
