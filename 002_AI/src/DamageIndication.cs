/*
 * Turns an indication toward its attacker every LateUpdate and hands itself back to its
 * DamageIndicator pool when done. Populate stores the attacker and activates the object;
 * UE_ShowComplete deactivates it and calls ReturnIndication.
 */
using TMPro;
using UnityEngine;

internal sealed class DamageIndication : MonoBehaviour
{
    [SerializeField] Components _components;

    void LateUpdate()
    {
        UpdateDirection();
    }

    void UpdateDirection()
    {
        // With no attacker the rotation is left as it was.
        if (_components.attacker != null)
        {
            transform.LookAt(_components.attacker.transform);
        }
    }

    internal void Populate(PlayerOrAi playerOrAi, float damage)
    {
        _components.attacker = playerOrAi;
        gameObject.SetActive(true);
    }

    public void UE_ShowComplete()
    {
        gameObject.SetActive(false);
        _components.damageIndicator.ReturnIndication(this);
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal DamageIndicator damageIndicator;
        [SerializeField] internal PlayerOrAi attacker;
        [SerializeField] internal TextMeshProUGUI damageText;
    }
}
