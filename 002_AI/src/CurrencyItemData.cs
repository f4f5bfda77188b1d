/*
 * Groups currency item assets by the currency each one is assigned to. The private currencyToItems
 * property builds the lookup on first read by calling InstantiateRecords. That method loads every
 * CurrencyItemData under the Resources path in dataPath and adds each one to the list for its
 * m_currency. Later reads reuse the cached dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using EvviNex;

[CreateAssetMenu(fileName = "CurrencyItemData", menuName = "UGenData/Other/CurrencyItemData")]
public class CurrencyItemData : ScriptableObject
{
	/// <summary>
	/// Filled together with m_currencyToItems by InstantiateRecords; it also holds loaded assets
	/// that are left out of the lookup for having no currency.
	/// </summary>
	private static CurrencyItemData[] currencyItems;

    private static Dictionary<CurrencyData, List<CurrencyItemData>> m_currencyToItems;

    private static Dictionary<CurrencyData, List<CurrencyItemData>> currencyToItems
    {
        get
        {
            if (m_currencyToItems == null) InstantiateRecords();
            return m_currencyToItems;
        }
    }

	private const string dataPath = "Data/CurrencyItems";

	[SerializeField, DisableInInlineEditors]
    private int m_id;
    public int Id => m_id;

    [SerializeField, ValueDropdown("Currencies")]
        private CurrencyData m_currency;
    public CurrencyData currency => m_currency;
    /// <summary>
    /// Supplies the choices for the ValueDropdown on m_currency.
    /// </summary>
    private CurrencyData[] Currencies => CurrencyData.Assets;

    private static void InstantiateRecords()
    {
        m_currencyToItems = new Dictionary<CurrencyData, List<CurrencyItemData>>();
        currencyItems = Resources.LoadAll<CurrencyItemData>(dataPath);

        foreach (CurrencyItemData item in currencyItems)
        {
            // Items with no currency are logged and kept out of the lookup, so they can never be
            // found by currency.
            if (item.m_currency == null)
            {
                Debug.LogWarning("Currency item found with null currency assignment.");
            }
            else
            {
                if (!m_currencyToItems.ContainsKey(item.m_currency))
                {
                    m_currencyToItems[item.m_currency] = new List<CurrencyItemData>();
                }

                m_currencyToItems[item.m_currency].Add(item);
            }
        }
    }
}
