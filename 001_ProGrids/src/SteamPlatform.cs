/*
 * Steam back end that keeps the DRM-free disk save but reads and writes achievements through Steam
 * user stats. Initialization adds a SteamManager, waits until it reports ready and registers the
 * achievement-stored callback. Loading achievements requests the current stats and waits until the
 * stats-received callback has copied each achievement's unlocked flag. Achievement names become
 * Steam keys by replacing spaces with underscores and converting to upper case.
 */
using System;
using System.Collections;
using Steamworks;
using UnityEngine;

public class SteamPlatform : DRMFreePlatform {

    private Callback<UserAchievementStored_t> _userAchievementStoredCallback;
    private Callback<UserStatsReceived_t>     _userStatsReceivedCallback;
    private bool                              _userStatsSetUp;

    public override PlatformID GetPlatformID() {
        PlatformID platformID = PlatformID.Steam;
        // Outside release builds, a fake platform ID that is set replaces Steam.
        if (SausageSoccerPrefs.buildMode != BuildMode.Release && SausageSoccerPrefs.fakePlatformID != PlatformID.None) {
            platformID = SausageSoccerPrefs.fakePlatformID;
        }
        return platformID; 
    }

    public override bool SupportsAchievements() {
        return true;
    }

    public override bool IsInitialized() {
        return (SteamManager.Initialized);
    }

    protected override IEnumerator InitializeRoutine() {
        gameObject.AddComponent<SteamManager>();

        //Wait for Steam Manager to be initialized
        while (!SteamManager.Initialized) {
            yield return null;
        }


        _userAchievementStoredCallback = Callback<UserAchievementStored_t>.Create( OnAchievementStored );

        yield break;
    }

    protected override IEnumerator LoadAchievementDataRoutine( User userInfo ) {
        _achievementData = PlatformServices.LocalAchievementData;

        while (SteamManager.Initialized == false) {
            yield return null;
        }

        SteamUserStats.RequestCurrentStats();

        _userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create( OnUserStatsRecieved );

        // The flag is reset here and set only by OnUserStatsRecieved, so this coroutine ends once
        // the stats response has been handled.
        _userStatsSetUp = false;
        while (!_userStatsSetUp) {
            yield return null;
        }
    }

    protected override IEnumerator TryToUnlockAchievementRoutine( AchievementData achievementData,
                                                                  System.Action unlockAction ) {
        if (SteamManager.Initialized) {
            // For example, an achievement named "Goal Scorer" maps to the key GOAL_SCORER.
            SteamUserStats.SetAchievement( achievementData.name.Replace( ' ', '_' ).ToUpper() );
            SteamUserStats.StoreStats();
            // The achievement is unlocked locally right after the store request, without waiting
            // for Steam to confirm. When Steam is not initialized, nothing is unlocked.
            unlockAction();
        }

        yield break;
    }

    private void OnUserStatsRecieved( UserStatsReceived_t inEvent ) {

        for (int i = 0; i < _achievementData.Length; i++) {
            bool unlocked = false;
            // Only entries that Steam returns a result for are updated; the others keep their
            // current flag.
            if (SteamUserStats.GetAchievement( _achievementData[i].name.Replace( ' ', '_' ).ToUpper(), out unlocked )) {
                _achievementData[i].unlocked = unlocked;
            }
        }
        
         _userStatsSetUp = true;
    }


    private void OnAchievementStored( UserAchievementStored_t inEvent ) {
        Debug.Log( "Achievement unlocked: " + inEvent.m_rgchAchievementName );
    }

    public override string GetCurrentUserName() {
        return SteamFriends.GetPersonaName();
    }

    public override string GetBuildID() {
        return SteamApps.GetAppBuildId().ToString();
    }
    
}
