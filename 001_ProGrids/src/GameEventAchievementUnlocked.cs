/*
 * Event carrying the AchievementData of an unlocked achievement, built through Create; unlike the
 * other events, it leaves the base context unset.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable]
public class GameEventAchievementUnlocked : GameEventBase {
    protected AchievementData _achievementData;

    public AchievementData GetAchievementDatum {
        get { return _achievementData; }
    }

    public static GameEventAchievementUnlocked Create(AchievementData inAchivementDatum) {
        GameEventAchievementUnlocked newEvent = new GameEventAchievementUnlocked();
        newEvent._achievementData = inAchivementDatum;
        return newEvent;
    }
}
