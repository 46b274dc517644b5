/*
 * Serializable record of one achievement: which stat group and stat it watches, how that stat is
 * compared with a target value, and whether it is already unlocked.
 */
using UnityEngine;

[System.Serializable]
public class AchievementData {

    public string name = string.Empty;
    public StatGroupType statGroupType = StatGroupType.Global;
    public GameStats associatedStat = GameStats.BodySmacks;
    [Tooltip("If compareType is Greater, unlocks when player's stat is greater than target value")]
    public CompareType compareType;
    public float targetValue;
    public bool unlocked;

    public void DumpLog() {
        Debug.Log( name + ", " + unlocked + ", " );
    }

}
