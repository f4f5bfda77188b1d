/*
 * Fills a level detail panel from a selected gallery grid element and relays the panel's submit
 * and close actions back to the caller. Setup must run first: it writes the level's mode, dates,
 * star rating, team icons, preview, name and author into the serialized UI references, and stores
 * the two callbacks that Submit and Close later invoke. The name and author are written even when
 * the element has no level record; only the level-specific fields are skipped then.
 */
using System;
using TMPro;
using EvviNex;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfoPanel : MonoBehaviour {
    [SerializeField] private Image gameTypeIcon;
    [SerializeField] private TextMeshProUGUI gameTypeLabel;
    [SerializeField] private TextMeshProUGUI levelName;
    [SerializeField] private TextMeshProUGUI levelAuthor;
    [SerializeField] private TextMeshProUGUI dateAddedText;
    [SerializeField] private TextMeshProUGUI lastUpdatedText;
    [SerializeField] private AnimatedSpritesImage[] starRatingsImages;
    [SerializeField] private TaperedRectangle[] teamIconsImages;
    [SerializeField] private Image levelPreviewImage;
    [SerializeField] private Sprite[] gameModeIcons;
    [SerializeField] private Color emptyColor = Color.clear;
    private Action onSubmit;
    private Action onClose;

    public void Setup(LevelGridElement menuItem, Image thumbnail, Action onClick, Action onDismiss) {
        LevelRecord level = menuItem.activated;
        if (level != null) {
            GameMode mode = level.GetGameMode();
            gameTypeLabel?.SetText(SingleMonoBehaviour<ScoreManager>.instance.GetGameModeDescription(mode));
            int index = (byte)mode;
            // The mode's byte value indexes gameModeIcons; if it is out of range the icon keeps
            // whatever sprite it already had.
            if (gameTypeIcon != null && index < gameModeIcons.Length) {
                gameTypeIcon.sprite = gameModeIcons[(byte)mode];
            }
            // A missing sprite is tinted with emptyColor (clear by default) so no blank box shows;
            // any sprite gets white so it renders untinted.
            if (gameTypeIcon != null && gameTypeIcon.sprite == null) {
                gameTypeIcon.color = emptyColor;
            }
            else if (gameTypeIcon != null) {
                gameTypeIcon.color = UnityEngine.Color.white;
            }

            dateAddedText?.SetText(level.createdAt.ToString("MMMM dd, yyyy"));
            lastUpdatedText?.SetText(level.updatedAt.ToString("MMMM dd, yyyy"));

            float totalStars = level.rating.rating;
            float raters = level.rating.total;
            // The average divides summed stars by rater count, with Mathf.Max keeping zero raters
            // from dividing by zero. Math.Round rounds halves to even, so a sum of 14 over 4
            // raters gives 3.5, which becomes 4.
            int r = (int)Math.Round(totalStars / Mathf.Max(1, raters));
            // If the average exceeds the number of star images, they are all left in their
            // previous frames.
            if (r <= starRatingsImages.Length && starRatingsImages.IsGreaterThanZero()) {
                for (int i = 0; i < starRatingsImages.Length; i++) {
                    if(i < r) {
                        starRatingsImages[i].JumpToFrame(1);
                    } else {
                        starRatingsImages[i].JumpToFrame(0);
                    }
                }
            }

            if(level.teams != null && level.teams.IsGreaterThanZero()) {
                teamIconsImages.ForEach(team => {
                    team.gameObject.SetActive(false);
                });

                // One icon is shown per team, in order; teams beyond the icon count get no icon.
                for (int i = 0; i < teamIconsImages.Length; i++) {
                    if (i < level.teams.Length) {
                        teamIconsImages[i].gameObject.SetActive(true);
                    }
                    else {
                        teamIconsImages[i].gameObject.SetActive(false);
                    }
                }
            } else {
                teamIconsImages.ForEach(team => {
                    team.gameObject.SetActive(false);
                });
            }

            if(thumbnail.mainTexture != null) {
                // Wraps the whole thumbnail texture in a new sprite with a centered pivot at 100
                // pixels per unit.
                levelPreviewImage.overrideSprite = Sprite.Create((Texture2D)thumbnail.mainTexture, new Rect(0, 0, thumbnail.mainTexture.width, thumbnail.mainTexture.height), new UnityEngine.Vector2(0.5f, 0.5f), 100.0f);
            }
        } else {
            Debug.LogError("No level data!");
        }

        levelName.SetText(menuItem.name);
        var u = SingleMonoBehaviour<SaveLoadManager>.instance.GetUserRecord(menuItem.userID);
        levelAuthor?.SetText(u != null? u.name : "Anonymous");
        this.onSubmit = onClick;
        this.onClose = onDismiss;
    }

    public void Submit() {
        // Hides the gallery's info panels and logs the selection before the stored submit callback
        // runs.
        SingleWindow<GalleryMenuController>.instance?.EnableAllPlayIndexElementPlayInfoPanels(false);
        SingleWindow<GalleryMenuController>.instance?.LogMapEntryAnalytic();
        onSubmit?.Invoke();
    }

    public void Close() {
        onClose?.Invoke();
    }
}
