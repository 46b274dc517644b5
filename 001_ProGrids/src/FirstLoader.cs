/*
 * A startup coroutine that survives scene loads, loads BaseScene and then the Managers scene
 * additively, and pushes the first game state. It then hides the loading panel and destroys
 * itself. The Managers scene is held back until PanelFirstLoad finishes PreHide, and it is skipped
 * if a GameManager already exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Script that opens the Gamesaves scene and waits to set inputs until Game Saves are instantiated
/// </summary>
public class FirstLoader : EvreNix
{
    [SerializeField]
    private AudioClip _titleTheme;

    private IEnumerator Start()
    {
        DontDestroyOnLoad(gameObject);

        if (_titleTheme.loadState != AudioDataLoadState.Loaded)
        {
            _titleTheme.LoadAudioData();
        }
        GameLoader.gameLoaded = true;

        var firstLoadPanel = GetComponentInChildren<PanelFirstLoad>();

        // load base game & game saves
        var startTime = Time.realtimeSinceStartup;
        yield return SceneManager.LoadSceneAsync(GameScenes.BaseScene.ToString(), LoadSceneMode.Additive);
        // Casts the enum to a build index, so the GameScenes values must match the scene order in
        // the build settings.
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int) GameScenes.BaseScene));
        Debug.Log("Empty Load Time: " + (Time.realtimeSinceStartup - startTime));

        // load remaining managers
        startTime = Time.realtimeSinceStartup;
        AsyncOperation loadManagers = null;
        if (!GameManager.DoesExist())
        {
            loadManagers = SceneManager.LoadSceneAsync(GameScenes.Managers.ToString(), LoadSceneMode.Additive);
            // With activation off, Unity stops progress at 0.9, so this loop waits for loading to
            // finish before PreHide runs.
            loadManagers.allowSceneActivation = false;
            while (loadManagers.progress < 0.9f)
            {
                yield return null;
            }

            yield return firstLoadPanel.PreHide();

            loadManagers.allowSceneActivation = true;
            yield return loadManagers;
        }

        GameManager.GSM.ClearGameStates();
        if (SausageSoccerPrefs.skipMenu)
        {
            GameManager.GSM.PushGameState(SausageSoccerPrefs.initGameState);
        }
        else
        {
            GameManager.GSM.PushGameState<GameStateMainMenu>();
        }
        Debug.Log("Managers Load Time: " + (Time.realtimeSinceStartup - startTime));

        // A realtime wait, so a changed time scale doesn't shorten or stretch it.
        yield return new WaitForSecondsRealtime(1.5f);
        yield return firstLoadPanel.HidePanel();

        Destroy(gameObject);
    }
}
