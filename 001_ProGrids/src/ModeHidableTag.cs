using System.Linq;
using UnityEngine;

/// <summary>
/// Create a component that enables or disables gameobjects in certain modes; ie. Map Mode, PC Settings, ect
/// </summary>

 /// <summary>
 /// Hides and shows objects based on gamestate of the game (ie. generic modes)
 /// </summary>
public class ModeHidableTag : TagBase
{
    [SerializeField]
    GameStateType[] _modesShown;

    public ModeHidableTag() { }

    public GameStateType[] GetModesShown(){
        return _modesShown;
    }

    /// <summary>
    /// Awake runs once, so a later mode change only takes effect through SetHidden.
    /// </summary>
    void Awake()
    {
        if (Singleton<GameManager>.DoesExist())
        {
            GameStateType currentMode = GameManager.GSM.GetActiveState().GetAssociatedGameStateType();
            // An empty _modesShown hides the object in every mode once a GameManager exists.
            SetHidden(!_modesShown.Contains(currentMode));
        }
    }

    public void SetHidden(bool setHidden)
    {
        gameObject.SetActive(!setHidden);
    }
}
