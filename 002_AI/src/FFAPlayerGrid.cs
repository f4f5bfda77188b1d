/*
 * Keeps an inspector-assigned list of grid item components; Populate steps through that list once
 * per item, alongside the given player-or-AI entries.
 */
using System.Collections.Generic;
using UnityEngine;

internal sealed class FFAPlayerGrid : MonoBehaviour
{
    [SerializeField] private Components _components;

    internal void Populate(List<PlayerOrAi> playerOrAis)
    {
        for (int i = 0; i < _components.fFAPlayerGridItems.Count; i++)
        {
            int index = i;
            // Last valid index into playerOrAis; an empty list gives -1.
            var lastIndex = playerOrAis.Count - 1;
        }
    }

    [System.Serializable] private class Components
    {
        [SerializeField] internal List<FFAPlayerGridItem> fFAPlayerGridItems;
    }
}
