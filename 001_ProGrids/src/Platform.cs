/*
 * Abstract base for platform back ends. It holds the achievement list and gives default,
 * do-nothing hooks for initializing, loading achievements and unlocking them, which subclasses
 * override. Subclasses must implement saving to and loading from disk. The public entry points
 * Initialize, LoadAchievementData and TryToUnlockAchievement run the overridable routines as
 * coroutines on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public abstract class Platform : EvreNix {

    public class User {
        public int     controllerID;
        public string  username;
        public Texture2D userIcon;
    }

    /// <summary>
    /// Starts as an empty array, so GetAchievementData returns an empty list until a subclass
    /// assigns one.
    /// </summary>
    protected AchievementData[] _achievementData = new AchievementData[0];

    private List<User>          _users           = new List<User>();

    public abstract PlatformID  GetPlatformID();

    public virtual bool IsInitialized() {
        return true;
    }

    public virtual Coroutine Initialize() {
        return StartCoroutine( InitializeRoutine() );
    }

    protected virtual IEnumerator InitializeRoutine() {
        yield break;
    }

    public virtual void Tick() {}

    public virtual bool SupportsAchievements() {
        return false;
    }

    public AchievementData[] GetAchievementData() {
        return _achievementData;
    }

    public virtual Coroutine LoadAchievementData( User userInfo ) {
        return StartCoroutine( LoadAchievementDataRoutine( userInfo ) );
    }

    protected virtual IEnumerator LoadAchievementDataRoutine( User userInfo ) {
        yield break;
    }

    public void TryToUnlockAchievement( AchievementData achievementData ) {

        // Only this lambda marks an achievement unlocked and dispatches the unlock event. The
        // routine override decides whether and when to call it, and the base routine never calls
        // it.
        StartCoroutine( TryToUnlockAchievementRoutine( achievementData, () => {
                                                                            achievementData.unlocked = true;
                                                                            GameEvents.Dispatch( GameEventAchievementUnlocked.Create( achievementData ) );
                                                                         } ) );
    }

    protected virtual IEnumerator TryToUnlockAchievementRoutine( AchievementData achievementData, System.Action unlockAction ) {
        yield break;
    }

    public virtual string GetCurrentUserName() {
        return "Player";
    }

    public virtual string GetBuildID() {
        return "UnknownPlatformBuildID";
    }

    public abstract void SaveToDisk( JSONNode inNode );

    public abstract JSONNode LoadFromDisk( );
}
