using Sirenix.OdinInspector;
using UnityEngine;
using EvviNex;
using EvviNex.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Base class for token views: holds the shown TokenData and lazily finds its child Image, text and
/// number components.
/// </summary>
public class TokenUIElement : UIBehaviour
{
    [SerializeField, ReadOnly] protected TokenData currentTokenData;
    private UnityEngine.UI.Image fullImage;
    private TMPro.TextMeshProUGUI text;
    private NumberToText numberToText;

    public virtual UnityEngine.UI.Image FullImage
    {
        get
        {
            if (fullImage == null)
            {
                // Returns the first Image in the object itself or its children, so child order
                // decides which Image this is; found while hidden, as TokensView hides slots first.
                fullImage = GetComponentInChildren<UnityEngine.UI.Image>(true);
            }
            return fullImage;
        }
    }

    public virtual TMPro.TextMeshProUGUI Text => this.GetComponentInChildrenIfNull(ref text);
    public virtual NumberToText NumberToText => this.GetComponentInChildrenIfNull(ref numberToText);
    /// <summary>
    /// Throws if no token data has been assigned yet.
    /// </summary>
    public int CurrentTokenID => currentTokenData.Id;

    /// <summary>
    /// Subclasses redraw through UpdateImages; the data is stored first so the redraw sees it.
    /// </summary>
    public virtual void UpdateTokenData(TokenData newTokenData)
    {
        currentTokenData = newTokenData;
        UpdateImages();
    }

    protected virtual void UpdateImages()
    {
    }
    
}
