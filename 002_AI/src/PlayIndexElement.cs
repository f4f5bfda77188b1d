/*
 * Gallery tile for one level. ConfigureElement stores the level and shows its rating and game type
 * when a published record exists. It also builds onSubmit to load the level as a play session from
 * a kiosk. When the tile is selected, Submit hides the info panels of all tiles under the same
 * parent and sets up the gallery's level info panel with this tile. It then shows this tile's own
 * panel with its play and info buttons.
 */
using System;
using TMPro;
using UnityEngine;
using EvviNex;

public class PlayIndexElement : IndexElement
{
    public Action onSubmit;
    public Action onClose;

    [SerializeField] GameObject playInfoPanel;
    [SerializeField] ButtonEvent playButton;
    [SerializeField] ButtonEvent infoButton;

    private LevelGridElement levelGridElement;
    private bool buttonListenersAdded;

    public void Submit()
    {
        //First we're gonna close all our children's info panels to guarantee the one we want is showing.
        transform.parent.GetComponentsInChildren<PlayIndexElement>().ForEach((PlayIndexElement ele) => { ele.EnablePlayInfoPanel(false); } );

        // CloseLevelInfoPanel returns the panel that is then set up with this tile's level,
        // thumbnail and callbacks.
        SingleWindow<GalleryMenuController>.instance.CloseLevelInfoPanel().Setup(
            this.levelGridElement, thumbnail, onSubmit, onClose);

        this.EnablePlayInfoPanel(true);
        // Adds listeners once; the play listener always runs the current onSubmit.
        if (!buttonListenersAdded)
        {
            buttonListenersAdded = true;
            // The lambda reads the field at press time, so a later ConfigureElement call changes
            // what play does without adding listeners.
            playButton.AddListener(() => { onSubmit?.Invoke(); });
            infoButton.AddListener(() => { SingleWindow<GalleryMenuController>.instance.OpenLevelInfoPanel(); });
        }
    }

    public void EnablePlayInfoPanel(bool enabled)
    {
        playInfoPanel.gameObject.SetActive(enabled);
    }

    public override void ConfigureElement(LevelGridElement element, bool isLiveGame, CategoryFilter catFilter = CategoryFilter.All, GameMode offlineGameMode = GameMode.count)
    {
        this.levelGridElement = element;

        if(element.activated != null)
        {
            daldatecRating.SetDaldatecRating(element.activated);
            SetGameType(element.activated.GetGameMode());
        }

        // The closure captures element and isLiveGame from this call.
        this.onSubmit = () =>
        {
            MainMenuManager.PlayGameSelectSound();
            SingleWindow<GalleryMenuController>.instance?.LogMapEntryAnalytic();
            SingleWindow<GalleryMenuController>.instance?.EnableAllPlayIndexElementPlayInfoPanels(false);
            VoxelType kioskType = VoxelType.playKiosk;
            // Live games load the room when one exists, and otherwise the local file by name.
            if (isLiveGame)
            {
                SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(
                    element.room != null
                        ? new LevelRef(element.room, false)
                        : new LevelRef(element.name, 0, null, false, false), false, kioskType);
            }
            else
            {
                // Otherwise the order matches the build index's Play: published, then local file,
                // then pending or rejected.
                SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(
                    element.activated != null ? new LevelRef(element.activated, null, false)
                    : element.existsOffline ? new LevelRef(element.name, 0, null, false, false)
                    : new LevelRef(element.unactivated, null, false)
                , false, kioskType);
            }
        };
    }
}
