/*
 * When a scene is opened before the first load has run, destroys any GameManager root and the
 * UIManager, marks the game as loaded and switches to FirstLoad. Extra or disabled instances
 * destroy themselves.
 */
using UnityEngine.SceneManagement;

/// <summary>
/// Object that disables itself when the game initially loads
/// </summary>
public class GameLoader : AutoSingleton<GameLoader>
{
    [UnityEngine.SerializeField]
    private bool _disabled;

    public static bool gameLoaded = false;

    private void Awake()
    {
        if (_disabled || !IsInstance())
        {
            Destroy(gameObject);
        }
        else if (!gameLoaded)
        {
            if (GameManager.DoesExist())
            {
                Destroy(GameManager.instance.transform.parent.gameObject);
            }
            if (UIManager.DoesExist())
            {
                Destroy(UIManager.instance.transform.gameObject);
            }
            // Set before the load so the next Awake doesn't redirect again.
            gameLoaded = true;
            SceneManager.LoadScene(GameScenes.FirstLoad.ToString());
        }
    }
}
