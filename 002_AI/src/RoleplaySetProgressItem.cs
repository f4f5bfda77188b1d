/*
 * Shows one category's progress marker: SetState stores whether it is active and swaps the icon
 * between the active and inactive sprites, and AvatarCategory tells callers which category the
 * marker tracks.
 */
using UnityEngine;
using UnityEngine.UI;
using Daldatec.Catalog;

public class RoleplaySetProgressItem : MonoBehaviour
{
    [SerializeField] private Image progressIcon = null;
    [SerializeField] private Sprite progressInactiveSprite = null;
    [SerializeField] private Sprite progressActiveSprite = null;
    [SerializeField] private AvatarCategory avatarCategory = 0;

    private bool state = false;

    public AvatarCategory AvatarCategory => avatarCategory;

    public bool State => state;

    public void SetState(bool isActive)
    {
        state = isActive;
        progressIcon.sprite = state ? progressActiveSprite : progressInactiveSprite;
    }
}
