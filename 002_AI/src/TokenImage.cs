/*
 * Image view of one token type, with no input handling. UpdateImages shows the
 * PolygonGraphicStroke outline only for the none type. It tints the full image white for filled
 * types or with SecondaryColor for none, and applies the data's sprite.
 */
using UnityEngine;

public class TokenImage : TokenUIElement
{
    private PolygonGraphicStroke emptyImage;

    /// <summary>
    /// Looked up lazily; the outline is optional and is skipped when absent.
    /// </summary>
    public PolygonGraphicStroke EmptyImage
    {
        get
        {
            if (emptyImage == null)
            {
                emptyImage = GetComponent<PolygonGraphicStroke>();
            }

            return emptyImage;
        }
    }

    public override void UpdateTokenData(TokenData newTokenData)
    {
        base.UpdateTokenData(newTokenData);
    }

    protected override void UpdateImages()
    {
        var isTokenTypeFilled = currentTokenData.Type != TokenRecord.Type.none;
        
        if (EmptyImage != null)
        {
            EmptyImage.isOn = !isTokenTypeFilled;
        }

        var displayColor = isTokenTypeFilled ? currentTokenData.PrimaryColor : currentTokenData.SecondaryColor;
        // For filled types PrimaryColor is replaced by white, so only none shows a data color.
        if (isTokenTypeFilled && currentTokenData.Type != TokenRecord.Type.none)
        {
            displayColor = Color.white;
        }

        FullImage.color = displayColor;
        FullImage.sprite = currentTokenData.TokenSprite;
    }
}
