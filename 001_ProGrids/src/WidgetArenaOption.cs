/*
 * Represents one arena tile in a selection grid. It reports which scene it loads and whether that
 * arena is locked, and on enable it shows either the arena image or the lock image over a randomly
 * picked pattern. The lock check uses the adventure rules when adventure mode is on, and the game
 * save otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class WidgetArenaOption : EvreNix
{
    [SerializeField]
    private Image _confirmButton;
    [SerializeField]
    private Image _arenaImage;
    [SerializeField]
    private Image _lockImage;
    [SerializeField]
    private RawImage _lockPatternImage;
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("_gameScene")]
    private GameScenes _levelToLoad = GameScenes.AQUARIUM;
    public GameScenes GetLevelToLoad()
    {
        return _levelToLoad;
    }

    public bool IsLocked()
    {
        if (SausageSoccerPrefs.adventureMode) { return !AdventureManager.IsArenaAllowed(_levelToLoad); }
        return !PlatformServices.GetGameSave().IsArenaUnlocked(_levelToLoad);
    }

    private void OnEnable()
    {
        _lockPatternImage.texture = Tweakables.UI.patternTextures.Random();
        _arenaImage.gameObject.SetActive(!IsLocked());
        _lockImage.gameObject.SetActive(IsLocked());
    }

    /// <summary>
    /// Only toggles the confirm button; WidgetArenaSelect moves the cursor and scales the tiles.
    /// </summary>
    public void SetSelected(bool selected) { _confirmButton.gameObject.SetActive(selected); }
}
