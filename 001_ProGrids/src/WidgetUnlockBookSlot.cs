/*
 * Shows one unlock entry in the book grid. It holds an UnlockReward, displays its name and icon,
 * and can switch to a locked look with a black icon and a "???" name. It also runs in edit mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class WidgetUnlockBookSlot : EvreNix
{
    [SerializeField]
    private TextMeshProUGUI _name;
    [SerializeField]
    private Image _icon;
    private UnlockReward _unlock;
    /// <summary>
    /// Starts as true to match the visuals SetUnlock writes, so calling SetUnlocked(true) on a new
    /// slot changes nothing.
    /// </summary>
    private bool _unlocked = true;

    public UnlockReward GetUnlock()
    {
        return _unlock;
    }
    public void SetUnlock(UnlockReward unlock)
    {
        _unlock = unlock;
        _name.text = unlock.GetName();
        _icon.sprite = unlock.GetSprite();
    }

    public void SetUnlocked(bool unlocked)
    {
        // Changes only on a state switch; unlocking restores the name from the assigned reward,
        // locking writes "???".
        if(unlocked != _unlocked)
        {
            _icon.color = unlocked ? Color.white : Color.black;
            _name.text = unlocked ? (_unlock != null ? _unlock.GetName() : _name.text) : "???";
            _unlocked = unlocked;
        }
    }
}
