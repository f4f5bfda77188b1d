/*
 * Pools DamageIndication objects in two lists: inactive ones set in the inspector and active ones
 * handed out. GetIndication moves the first inactive entry into the active list, and
 * ReturnIndication moves it back and deactivates it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

internal sealed class DamageIndicator : MonoBehaviour
{
    [SerializeField] Components _components;

    internal void Populate(PlayerCharacter playerCharacter)
    {
        _components.playerCharacter = playerCharacter;
    }

    internal void TakeDamage(PlayerOrAi playerOrAi, float damage)
    {
    }

    internal void ReturnIndication(DamageIndication damageIndication)
    {
        damageIndication.gameObject.SetActive(false);
        _components.inactiveIndications.Add(damageIndication);
        _components.activeIndications.Remove(damageIndication);
    }

    /// <summary>
    /// When nothing is inactive, the first active entry is reused; that is the earliest one still
    /// out. At least one indication must exist in either list, or the indexing throws.
    /// </summary>
    DamageIndication GetIndication()
    {
        if (_components.inactiveIndications.Count > 0)
        {
            DamageIndication indication = _components.inactiveIndications[0];
            _components.activeIndications.Add(indication);
            _components.inactiveIndications.RemoveAt(0);

            return indication;
        }
        else
        {
            return _components.activeIndications[0];
        }
    }

    [System.Serializable]
    private class Components
    {
        internal PlayerCharacter playerCharacter;
        [SerializeField] internal List<DamageIndication> inactiveIndications = new List<DamageIndication>();
        internal List<DamageIndication> activeIndications = new List<DamageIndication>();
    }
}
