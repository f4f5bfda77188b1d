/*
 * Fills the vending machine's token slots from the accepted token records. UpdateTokenUIElements
 * hides every slot; then, if there are no more records than slots, it gives slot i the TokenData
 * for record i and shows it. The instance is found lazily under the mobile screen-space root
 * through VendingMachineMenu. Images and buttons both go through this same routine.
 */
using System.Linq;
using EvviNex;
using UnityEngine;

public class TokensView : MonoBehaviour
    
{
    private static TokensView m_instance;

    public TokenButton[] tokenButtons;
    
    public TokenImage[] tokenImages;

    public GameObject buttonsPanelGameObject;

    public static TokensView instance
    {
        get
        {
            // Cached once found; while the root or the menu is missing it returns null and tries
            // again on the next access.
            if (m_instance == null)
            {
                m_instance = SingleMonoBehaviour<MobileScreenSpace>.instance?.GetComponentInChildren<VendingMachineMenu>(true)?.TokensView;
            }

            return m_instance;
        }
    }

    public TokenDataCollection TokenData => DataCollectionManager.instance.TokenData; 

    public Color UpdateTokenCapsuleMaterialColor()
    {
        // The capsule color follows the menu's last used capsule type.
        var lastUsedType = SingleWindow<VendingMachineMenu>.instance.lastUsedCapsuleType;
        return TokenData.GetCapsuleColor(lastUsedType);
    }

    public void ActivateButtonsPanel(bool isActive)
    {
        buttonsPanelGameObject?.SetActive(isActive);
    }

    public void UpdateTokenViewImages(TokenCounts tokenCounts)
    {
        UpdateTokenUIElements(tokenCounts, tokenImages);
    }

    public void UpdateTokenViewButtons(TokenCounts tokenCounts)
    {
        UpdateTokenUIElements(tokenCounts, tokenButtons);
    }

    public void UpdateTokenViewUIElements(TokenCounts tokenCounts)
    {
        // Images are refreshed before buttons, and each array is handled on its own.
        UpdateTokenViewImages(tokenCounts);
        UpdateTokenViewButtons(tokenCounts);
    }

    public void UpdateTokenUIElements(TokenCounts tokenCounts, TokenUIElement[] tokenUIElements)
    {
        if (tokenUIElements == null)
        {
            return;
        }

        TokenCounts newTokenCounts = new TokenCounts(tokenCounts);

        var tokenViewCount = tokenUIElements.Length;

        // get all accepted token records
        var tokenRecords = TokenRecord.all?.Where(i => i != null && i.IsAcceptedType).ToArray();

        // With no accepted records the slots keep their previous state, since hiding happens only
        // inside this check.
        if (tokenRecords.IsGreaterThanZero() && tokenUIElements.IsGreaterThanZero())
        {
            // All slots are hidden first, so slots left over from a longer earlier list do not
            // stay visible.
            tokenUIElements?.ForEach(element =>
            {
                if (element != null && element?.gameObject != null)
                {
                    element?.gameObject?.SetActive(false);
                }
            });

            // With more records than slots, every slot stays hidden: five records and four buttons
            // show none, while three records and four buttons show the first three.
            if (tokenRecords.Length <= tokenUIElements.Length)
            {
                tokenRecords?.For((i, element) =>
                {
                    if (tokenUIElements[i] != null && element != null)
                    {
                        // Grab the TokenData for this TokenRecord
                        var tokenTypeData = TokenData?.GetData(element.tokenType);
                        // A record type without TokenData leaves its slot hidden, and the next
                        // record still uses its own index, so gaps can appear.
                        if (tokenTypeData != null)
                        {
                            UpdateTokenDataForTokenUIElement(tokenUIElements[i], tokenTypeData);

                            if (tokenUIElements[i] != null && tokenUIElements[i]?.gameObject != null)
                            {
                                tokenUIElements[i]?.gameObject?.SetActive(true);
                            }
                        }
                    }
                });
            }
        }
    }

    private void UpdateTokenCounts(ref TokenCounts tokenCount, TokenRecord.Type type)
    {
        tokenCount.Decrement(type);
    }

    private void UpdateTokenDataForTokenUIElement(TokenUIElement tokenUIElement, TokenData newTokenData)
    {
        tokenUIElement?.UpdateTokenData(newTokenData);
    }
}
