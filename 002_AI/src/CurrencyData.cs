/*
 * Holds one currency's display colors and fallback image, and gives shared access to every
 * currency asset.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class CurrencyData : ScriptableObject
{
    public string label;
    public string key;
    public Color color;
    public Color textColor;
    public Color darkColor;
    public Color darkTextColor;
    public Sprite fallbackImage;

    private const string dataPath = "Data/Currency";
    private static CurrencyData[] m_assets;
    public ColorBlock GetColorBlock()
    {
        // Normal, highlighted and pressed all use the currency color, and disabled is grey; fields
        // not set here stay at their zero defaults.
        return new ColorBlock()
        {
            normalColor = color,
            highlightedColor = color,
            pressedColor = color,
            disabledColor = Color.gray,
            colorMultiplier = 1.0f,
        };
    }
    public static CurrencyData[] Assets
    {
        get
        {
            // All CurrencyData assets under Resources/Data/Currency load on the first read and
            // stay cached; assigning null forces a reload on the next read.
            if (m_assets == null) InstantiateRecords();
            return m_assets;
        }
        set => m_assets = value;
    }

    private static void InstantiateRecords()
    {
        var _assets = Resources.LoadAll(dataPath, typeof(CurrencyData));
        m_assets = new CurrencyData[_assets.Length];
        for (int i = 0; i < _assets.Length; i++) m_assets[i] = (CurrencyData)_assets[i];
    }
}
