/*
 * On Awake, when a GameManager exists, reads the active game state's type and disables each listed
 * component if that type is in _modesDisabled, otherwise enables them; it toggles components, not
 * the GameObject.
 */
using System.Linq;
using UnityEngine;

//disables certain components in certain modes. THIS DISABLES NON-COSMETIC COMPONENTS<- this is important

public class ModeDisableTag : TagBase
{
    [SerializeField]
    GameStateType[] _modesDisabled;

    [SerializeField]
    MonoBehaviour[] _componentsDisabled;

    public ModeDisableTag() { }

    public GameStateType[] GetModesDisabled(){
        return _modesDisabled;
    }
    
    void Awake()
    {
        if (Singleton<GameManager>.DoesExist())
        {
            GameStateType currentMode = GameManager.GSM.GetActiveState().GetAssociatedGameStateType();
            SetDisabled(_modesDisabled.Contains(currentMode));
        }
    }

    public void SetDisabled(bool setDisabled)
    {
        for(int i = 0; i < _componentsDisabled.Length; i++)
        _componentsDisabled[i].enabled = !setDisabled;
    }
}
