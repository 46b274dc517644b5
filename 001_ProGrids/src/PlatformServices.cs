/*
 * Singleton hub that picks the platform back end and owns the player saves, the global game save
 * and the local achievement list. It coordinates saving and loading through that platform.
 * Initialization adds the platform component and waits for it to start. It then loads the save,
 * writing and rereading a fresh one if none loads, and loads achievement data last. Every frame it
 * looks for dirty stats; when it finds any, it checks achievements before marking all stats clean,
 * because the achievement checks read the dirty flags.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LinqTools;
using SimpleJSON;

public class PlatformServices : Singleton<PlatformServices> {

    /// <summary>
    /// Part of the save file name, so changing it makes the game look for a different file.
    /// </summary>
    private static readonly int _saveVersion = 0;

    private Platform _currentPlatform;

    private List<PlayerSave> _playerSaves = new List<PlayerSave>();
    [SerializeField] private GameSave _gameSave = new GameSave();

    [SerializeField] private AchievementData[] _localAchievementData;

    public static Platform CurrentPlatform {
        get {
            return instance._currentPlatform;
        }
    }

    public static string GetSaveName() {
        return "/ssc_save_" + _saveVersion;
    }

    public static string GetSaveLocation() {
        // For example, with version 0 the file is ssc_save_0.sausage in the persistent data path.
        return Application.persistentDataPath + GetSaveName() + ".sausage";
    }

    public static List<PlayerSave> GetPlayerSaves() {
        return instance._playerSaves;
    }

    /// <summary>
    /// Adds a save and re-sorts the whole list. Names without "Player " come first, since false
    /// orders before true, and each group is then ordered by name.
    /// </summary>
    public static void RegisterSave( PlayerSave save ) {
        instance._playerSaves.Add( save );
        //Sort to show the right names in the right order on return to character select
        instance._playerSaves = instance._playerSaves.OrderBy( x => x.GetName().Contains( "Player " ) ).ThenBy( x => x.GetName() ).ToList();
    }

    public static GameSave GetGameSave() {
        return instance._gameSave;
    }

    public static AchievementData[] LocalAchievementData {
        get {
            return instance._localAchievementData;
        }
    }

    public Coroutine Initialize() {
        return StartCoroutine( InitializeRoutine() );
    }

    /// <summary>
    /// The DRM-free back end is used unless the fake platform preference is Steam.
    /// </summary>
    private IEnumerator InitializeRoutine() {
        if (SausageSoccerPrefs.fakePlatformID != PlatformID.Steam) {
            _currentPlatform = gameObject.AddComponent<DRMFreePlatform>();
        }
        else {
            _currentPlatform = gameObject.AddComponent<SteamPlatform>();
        }

        // The platform must finish starting before the save is loaded, because LoadFromDisk reads
        // through it.
        yield return _currentPlatform.Initialize();

        // When no save loads, a default one is written, which fills in the eight default players.
        // It is then read back so the state in memory matches the file.
        if (!LoadFromDisk()) {
            SaveToDisk();
            LoadFromDisk();
        }

        // Passes no user; the shown platform routines do not read it.
        yield return _currentPlatform.LoadAchievementData( null );
    }

    public static void SetPlatform( Platform platform ) {
        instance._currentPlatform = platform;
    }

    private void Update() {
        CheckForDirtyStats();

        if (_currentPlatform) {
            _currentPlatform.Tick();
        }
    }

    private void CheckForDirtyStats() {
        // Does nothing until the game manager exists and has finished start-up.
        if (GameManager.DoesExist() && GameManager.finishedStartUp ) {

            bool hasDirtyStat = false;

            for (int i = 0; i < _playerSaves.Count; i++) {
                if (_playerSaves[i].AreStatsDirty()) {
                    _playerSaves[i].UpdateStatView();
                    hasDirtyStat = true;
                }
            }

            if (_gameSave.GetGlobalStats().AreStatsDirty()) {
                _gameSave.GetGlobalStats().UpdateStatView();
                hasDirtyStat = true;
            }

            if (_gameSave.GetAdventureStats().AreStatsDirty()) {
                _gameSave.GetAdventureStats().UpdateStatView();
                hasDirtyStat = true;
            }

            // Achievements are checked before stats are marked clean, because
            // TryToUnlockAchievements only tests saves whose stats are still dirty.
            if (hasDirtyStat == true) {
                TryToUnlockAchievements();

                for (int i = 0; i < _playerSaves.Count; i++) {
                    _playerSaves[i].MarkStatsClean();
                }

                _gameSave.GetGlobalStats().MarkStatsClean();
                _gameSave.GetAdventureStats().MarkStatsClean();
            }

        }
    }

    public static void ClearSave() {
        instance._playerSaves.Clear();
        instance._gameSave.Clear();
        AdventureManager.ClearSave();
    }

    public static void SaveToDisk() {
        Debug.Log( "START SAVE" );
        float startTime = Time.realtimeSinceStartup;
        JSONNode node = JSON.Parse( "{}" );

        // Make sure data is complete
        for (int i = 0; i < 8; i++) {
            // Makes sure saves named Player 1 to Player 8 exist. Each missing one is created and
            // registered, which re-sorts the list.
            bool playerExists = false;
            for (int j = 0; j < instance._playerSaves.Count; j++) {
                if (instance._playerSaves[j].GetName() == "Player " + (i + 1)) {
                    playerExists = true;
                    break;
                }
            }

            if (!playerExists) {
                PlayerSave newSave = new PlayerSave( "Player " + (i + 1) );
                RegisterSave( newSave );
            }
        }


        for (int i = 0; i < instance._playerSaves.Count; i++) {
            instance._playerSaves[i].Save( node );
        }

        instance._gameSave.Save( node );
        
        AdventureManager.instance.Save( node );

        // The platform writes the assembled node to disk. The DRM-free back end first overwrites
        // its achievement entries with the current unlocked flags.
        instance._currentPlatform.SaveToDisk( node );

        Debug.Log( string.Format( "FINISH SAVE. Time: {0}", (Time.realtimeSinceStartup - startTime) ) );
    }

    public static bool LoadFromDisk() {
        Debug.Log( "START LOAD" );
        // The list is cleared first so loading cannot duplicate saves. If no node comes back, the
        // list stays empty and the game save and adventure data keep their current values.
        instance._playerSaves.Clear();

        JSONNode node = instance._currentPlatform.LoadFromDisk();

        if (node != null) {
            var playerNodes = node["Players"].Children.ToList();
            for (int i = 0; i < playerNodes.Count(); i++) {
                // Each save is created from a name in the Players array and then reads its data
                // from the whole node.
                var save = new PlayerSave( playerNodes[i]["Name"] );
                save.Load( node );
                RegisterSave( save );
            }

            instance._gameSave.Load( node );
            AdventureManager.instance.Load( node );
        }

        Debug.Log( "FINISH LOAD" );
        // False means no save was found, which initialization takes as the cue to write a new one.
        return node != null;
    }

    public void TryToUnlockAchievements() {

        GameSave globalSave = instance._gameSave;
        List<PlayerSave> localSaves = instance._playerSaves;

        for (int i = 0; i < CurrentPlatform.GetAchievementData().Length; i++) {
            AchievementData achievement = CurrentPlatform.GetAchievementData()[i];

            // Achievements that are already unlocked are skipped.
            if (achievement.unlocked)
                continue;

            switch (achievement.statGroupType) {
                // PlayerMatch and PlayerAll are handled the same way: each player save with dirty
                // stats is tested against the target.
                case StatGroupType.PlayerMatch:
                    for (int j = 0; j < localSaves.Count; j++) {
                        PlayerSave localSave = localSaves[j];
                        if (localSave.AreStatsDirty()) {
                            TryToUnlockAchievement( achievement, localSave.GetStat( achievement.associatedStat ) );
                        }
                    }
                break;

                case StatGroupType.PlayerAll:
                    for (int j = 0; j < localSaves.Count; j++) {
                        PlayerSave localSave = localSaves[j];
                        if (localSave.AreStatsDirty()) {
                            TryToUnlockAchievement( achievement, localSave.GetStat( achievement.associatedStat ) );
                        }
                    }
                break;

                case StatGroupType.Global:
                    if (globalSave.GetGlobalStats().AreStatsDirty()) {
                        TryToUnlockAchievement( achievement, globalSave.GetGlobalStat( achievement.associatedStat ) );
                    }
                break;

                case StatGroupType.Adventure:
                    if (globalSave.GetAdventureStats().AreStatsDirty()) {
                        TryToUnlockAchievement( achievement, globalSave.GetAdventureStat( achievement.associatedStat ) );
                    }
                break;

                default:
                break;
            }

        }
    }

    private void TryToUnlockAchievement( AchievementData achieve, float currentValue ) {
        // The comparison is handed to CompareUtils with the achievement's compare type and target.
        // Only a passing result asks the platform to unlock.
        if (CompareUtils.CompareTo( currentValue, achieve.compareType, achieve.targetValue )) {
            CurrentPlatform.TryToUnlockAchievement( achieve );
        }
    }
}
