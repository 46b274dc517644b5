/*
 * Runs the adventure mode as a singleton that other code reaches mostly through static methods. It
 * counts days, picks and spawns each day's story quests, tracks which quests are done, records
 * explored zone volume and NPC help or hurt counts, and writes all of this to and from a JSON
 * save. A day starts with StartQuestDay, which clears the previous quest objects and, from day 1
 * on, calls SetupQuests to instantiate up to NumQuestsSpawnedPerDay quests under a shared root
 * object. Quests report through MarkQuestStarted and MarkQuestComplete. The completion coroutine
 * updates platform stats, plays the UI and pays hat coins, and once QuestsRequiredPerDay quests
 * are done it runs FinishQuestDay, which pushes either the day-end or the finale game state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LinqTools;

public class AdventureManager : Singleton<AdventureManager>, ISaveable
{
    /// <summary>
    /// FinishQuestDayRoutine compares the current day against this: below 4 it pushes the day-end
    /// state, and at 4 or more it enters the finale.
    /// </summary>
    public static readonly int DaysInSeason = 4;
    /// <summary>
    /// Upper bound on how many quests SetupQuests picks at random; fewer are spawned when not
    /// enough quest types pass its filters.
    /// </summary>
    public static readonly int NumQuestsSpawnedPerDay = 4;
    /// <summary>
    /// Number of completions that ends a day; being one lower than the spawn count, it lets one
    /// spawned quest stay unfinished.
    /// </summary>
    public static readonly int QuestsRequiredPerDay = 3;

    /// <summary>
    /// Inspector entry that pairs a character, the enumType key read by GetNPCFriendList, with the
    /// characters listed as its friends.
    /// </summary>
    [Serializable]
    public class NPCFriends : Enumel<CharacterType>
    {
        public List<CharacterType> friends = new List<CharacterType>();
    }

    /// <summary>
    /// Invoked from the QuestInProgress setter only when the quest in progress actually changes; it
    /// starts as an empty delegate so it can be called without a null check.
    /// </summary>
    public static Action ChangeQuestInProgressCallback = () => { };

    /// <summary>
    /// At 0 StartQuestDay spawns no quests; the value is advanced by IncrementDay, set once from
    /// prefs in StartQuestDay, or restored by Load.
    /// </summary>
    private int _currentDay = 0;

    /// <summary>
    /// Key/value progress store exposed as Progress; keys carrying the "Today" token are cleared at
    /// the start of each quest day, and it is saved and loaded with the rest of this class.
    /// </summary>
    private ProgressKVP _progress = new ProgressKVP();

    private float _totalTrackerVolume = 0;
    private float _totalExploredVolume = 0;
    /// <summary>
    /// Filled once by TryCacheTrackerWeights with each tracker zone's volume; its count is also the
    /// number of trackers needed for the fully explored stat.
    /// </summary>
    private Dictionary<ExploreTracker, float> _trackerToVolumeMap = new Dictionary<ExploreTracker, float>();
    private List<ExploreTracker> _exploredTrackers = new List<ExploreTracker>();
    /// <summary>
    /// Explored count at the last GetExploreProgress sum; -1 forces a recompute on the first call
    /// and on the first call after ClearSave.
    /// </summary>
    private int _lastTrackersExploredCount = -1;

    [SerializeField]
    private StoryQuest[] _storyQuests;
    /// <summary>
    /// Built in Awake from _storyQuests and keyed by each prefab's quest type; quest selection,
    /// sorting and instantiation all look prefabs up here.
    /// </summary>
    private Dictionary<QuestType, StoryQuest> _storyQuestPrefabMap = new Dictionary<QuestType, StoryQuest>();

    /// <summary>
    /// Makes the prefs day override apply at most once, so later days advance normally.
    /// </summary>
    private bool _questDayOverriden = false;

    /// <summary>
    /// Parent of every spawned quest; it is created in Awake, so SetQuestsHidden needs Awake to
    /// have run.
    /// </summary>
    private Transform _questRoot;
    private Dictionary<QuestType, Quest> _activeQuestMap = new Dictionary<QuestType, Quest>();
    /// <summary>
    /// Coroutines started through StartQuestRoutine, kept so ClearQuests can stop them.
    /// </summary>
    private List<Coroutine> _questRoutines = new List<Coroutine>();

    /// <summary>
    /// Quest types for the current day, restored from CurrentDayQuests by Load; SetupQuests reuses
    /// them instead of picking anew, then stores its final list here again.
    /// </summary>
    private List<QuestType> _savedDayQuestTypes = new List<QuestType>();
    private List<QuestType> _questTypesCompleteToday = new List<QuestType>();
    /// <summary>
    /// Quest types ever completed in this save; the random selection in SetupQuests never picks
    /// these again.
    /// </summary>
    private List<QuestType> _questTypesCompleteTotal = new List<QuestType>();

    private Quest _questInProgress = null;
    /// <summary>
    /// Cached by the QuestInProgress setter as whether the quest is non-null.
    /// </summary>
    private bool _hasQuestInProgress = false;

    private List<Biome> _allowedBiomes = new List<Biome>();
    /// <summary>
    /// Day for which _allowedBiomes was last built; -1 forces the first call to build it.
    /// </summary>
    private int _lastCheckedCurrentDay = -1;

    /// <summary>
    /// Shared list rebuilt by GetActiveNPCs on every call.
    /// </summary>
    private List<PlayerNPCInput> _activeNPCs = new List<PlayerNPCInput>();

    [SerializeField]
    private List<NPCFriends> _npcFriends = new List<NPCFriends>();
    /// <summary>
    /// Sum of helps and hurts per character, kept up by InteractWithNPC and rebuilt from both in
    /// Load.
    /// </summary>
    private Dictionary<CharacterType, int> _npcInteractions = new Dictionary<CharacterType, int>();
    private Dictionary<CharacterType, int> _npcHelps = new Dictionary<CharacterType, int>();
    private Dictionary<CharacterType, int> _npcHurts = new Dictionary<CharacterType, int>();

    /// <summary>
    /// Set when FinishQuestDayRoutine enters the finale; it is saved and loaded, and ClearSave
    /// resets it.
    /// </summary>
    private bool _enteredFinale = false;

    [SerializeField]
    private ChatDialogueCache _chatDialogueCache;

    /// <summary>
    /// Maps an arena loader scene to its biome, and any other scene gives Biome.None;
    /// GetBiomeAssociatedArena is the reverse mapping.
    /// </summary>
    public static Biome GetAssociatedBiome(GameScenes arena)
    {
        switch (arena)
        {
            case GameScenes.ArenaLoader_Sea: return Biome.Sea;
            case GameScenes.ArenaLoader_Jungle: return Biome.Jungle;
            case GameScenes.ArenaLoader_Desert: return Biome.Desert;
            case GameScenes.ArenaLoader_Hollywood: return Biome.Hollywood;
            default: return Biome.None;
        }
    }

    public static ProgressKVP Progress { get { return Instance._progress; } }

    public static int GetCurrentDay()
    {
        return Instance._currentDay;
    }

    public static void IncrementDay()
    {
        Instance._currentDay++;
    }

    /// <summary>
    /// Adds a tracker only once and ignores repeats. When the explored count reaches the number of
    /// cached tracker zones, the fully explored stat is set to 1 if platform services exist. Load
    /// also routes saved trackers through here.
    /// </summary>
    public static void MarkTrackerExplored(ExploreTracker tracker)
    {
        if (!Instance._exploredTrackers.Contains(tracker))
        {
            Instance._exploredTrackers.Add(tracker);
            if (Instance._exploredTrackers.Count == Instance._trackerToVolumeMap.Count)
            {
                if(PlatformServices.DoesExist())
                {
                    PlatformServices.GetGameSave().UpdateStat(GameStats.OverworldFullyExplored, 1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Returns explored zone volume over total zone volume, so TryCacheTrackerWeights must have
    /// filled the totals first. The sum is redone only when the explored count changed since the
    /// last call; e.g. trackers of volume 30 and 20 explored out of 200 give 50 / 200 = 0.25.
    /// Explored trackers without a cached volume add nothing.
    /// </summary>
    public static float GetExploreProgress()
    {
        if (Instance._lastTrackersExploredCount != Instance._exploredTrackers.Count)
        {
            Instance._totalExploredVolume = 0;
            for (int i = 0; i < Instance._exploredTrackers.Count; i++)
            {
                float v = 0;
                if (Instance._trackerToVolumeMap.TryGetValue(Instance._exploredTrackers[i], out v))
                {
                    Instance._totalExploredVolume += v;
                }
            }
            Instance._lastTrackersExploredCount = Instance._exploredTrackers.Count;
        }
        return Instance._totalExploredVolume / Instance._totalTrackerVolume;
    }

    /// <summary>
    /// Runs only while the volume map is empty, so later calls keep the first cache. Reads every
    /// ExploreTrackerZone tag; two zones reporting the same tracker would make Dictionary.Add
    /// throw.
    /// </summary>
    public static void TryCacheTrackerWeights()
    {
        if (Instance._trackerToVolumeMap.Count == 0)
        {
            Instance._totalTrackerVolume = 0;
            List<ExploreTrackerZone> trackerZones = TagManager.GetTagList<ExploreTrackerZone>();
            for (int i = 0; i < trackerZones.Count; i++)
            {
                Instance._totalTrackerVolume += trackerZones[i].GetZoneVolume();
                Instance._trackerToVolumeMap.Add(trackerZones[i].GetTracker(), trackerZones[i].GetZoneVolume());
            }
        }
    }

    /// <summary>
    /// Builds the prefab lookup, where a repeated quest type among _storyQuests would throw, and
    /// creates the QuestRoot child that holds spawned quests.
    /// </summary>
    void Awake()
    {
        _currentDay = 0;

        for (int i = 0; i < _storyQuests.Length; i++)
        {
            _storyQuestPrefabMap.Add(_storyQuests[i].GetQuestType(), _storyQuests[i]);
        }

        _questRoot = new GameObject("QuestRoot").transform;
        _questRoot.SetParent(this.transform);
        _questRoot.ResetLocals(WadeUtils.ResetType.AllLocals);
    }

    /// <summary>
    /// Unity editor hook that runs EnumelUtils.ValidateData over the friend entries when inspector
    /// values change.
    /// </summary>
    void OnValidate()
    {
        EnumelUtils.ValidateData<CharacterType, NPCFriends>(_npcFriends);
    }

    /// <summary>
    /// Indexes the prefab map directly, so a quest type with no prefab throws KeyNotFoundException.
    /// </summary>
    public static StoryQuest GetStoryQuest(QuestType questType)
    {
        return Instance._storyQuestPrefabMap[questType];
    }

    /// <summary>
    /// Returns the live map rather than a copy, so callers see quests that are added or cleared
    /// later.
    /// </summary>
    public static Dictionary<QuestType, Quest> GetActiveQuestMap()
    {
        return Instance._activeQuestMap;
    }

    /// <summary>
    /// Runs the routine on this object and records it so ClearQuests can stop it when the day is
    /// reset.
    /// </summary>
    public static Coroutine StartQuestRoutine(IEnumerator questIEnumerator)
    {
        Coroutine c = Instance.StartCoroutine(questIEnumerator);
        Instance._questRoutines.Add(c);
        return c;
    }

    public static List<QuestType> GetQuestTypesCompleteToday()
    {
        return Instance._questTypesCompleteToday;
    }

    /// <summary>
    /// Forgets today's completions and the saved quest set, so the next SetupQuests picks new
    /// quests instead of respawning the old ones.
    /// </summary>
    public static void ClearDayQuests()
    {
        Instance._questTypesCompleteToday.Clear();
        Instance._savedDayQuestTypes.Clear();
    }

    /// <summary>
    /// Order matters here: old quests and their routines are cleared first, then the day may be
    /// overridden from prefs (once per session, only with skipMenu and overrideSeasonDay set), then
    /// the "Today" progress keys are dropped. Quests are spawned only from day 1 on.
    /// </summary>
    public static void StartQuestDay()
    {
        ClearQuests();

        if (SausageSoccerPrefs.skipMenu && SausageSoccerPrefs.overrideSeasonDay && !Instance._questDayOverriden)
        {
            Instance._currentDay = SausageSoccerPrefs.seasonDay;
            Instance._questDayOverriden = true;
        }

        Progress.ClearKeysWithToken("Today");
        if (Instance._currentDay > 0)
        {
            Instance.SetupQuests();
        }
    }

    /// <summary>
    /// Runs on this object; MarkQuestCompleteRoutine yields on the returned coroutine when the last
    /// required quest is done.
    /// </summary>
    public static Coroutine FinishQuestDay()
    {
        return Instance.StartCoroutine(Instance.FinishQuestDayRoutine());
    }

    /// <summary>
    /// If fewer than QuestsRequiredPerDay quests were done, active quests not yet counted are
    /// marked completed until the count reaches the requirement. Each one counts as helping the
    /// first character in its setups and, if there is a second, hurting that one; e.g. one done out
    /// of three needed adds two more. After that it waits for the load/save panel and replaces the
    /// game state stack.
    /// </summary>
    IEnumerator FinishQuestDayRoutine()
    {
        if (Instance._questTypesCompleteToday.Count < QuestsRequiredPerDay)
        {
            foreach (KeyValuePair<QuestType, Quest> kvp in Instance._activeQuestMap)
            {
                Quest quest = kvp.Value;
                if (!Instance._questTypesCompleteToday.Contains(quest.GetQuestType()))
                {
                    Instance._questTypesCompleteToday.Add(quest.GetQuestType());

                    // Assumes each quest has at least one character setup; indexing [0] throws on
                    // an empty array.
                    InteractWithNPC(quest.GetCharacterSetups()[0].character, true);

                    if (quest.GetCharacterSetups().Length > 1)
                    {
                        InteractWithNPC(quest.GetCharacterSetups()[1].character, false);
                    }

                    if (Instance._questTypesCompleteToday.Count >= QuestsRequiredPerDay)
                    {
                        break;
                    }
                }
            }
        }

        // The load/save panel is opened in Load mode and awaited before any game state change.
        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);

        // Days 1 to 3 go to the day-end state, and day 4 and beyond enter the finale. In both
        // branches the root state type is read before ClearGameStates empties the stack.
        if (Instance._currentDay < DaysInSeason)
        {
            SSCGameStateParams gsp = new SSCGameStateParams();
            gsp.allowShowLabel = false;
            gsp.rootGameStateType = GameManager.GSM.GetActiveState().GetAssociatedGameStateType();
            GameManager.GSM.ClearGameStates();
            GameManager.GSM.PushGameState<GameStateAdventureDayEnd>(gsp);
        }
        else
        {
            _enteredFinale = true;
            AdventureFinaleParams gsp = new AdventureFinaleParams();
            gsp.fromTieBreaker = false;
            gsp.allowShowLabel = false;
            gsp.rootGameStateType = GameManager.GSM.GetActiveState().GetAssociatedGameStateType();
            GameManager.GSM.ClearGameStates();
            GameManager.GSM.PushGameState<GameStateAdventureFinale>(gsp);
        }
    }

    /// <summary>
    /// Picks the day's quest types, in order of priority, from the prefs overrides when skipping
    /// the menu, from the saved set for this day, or from a random draw. It then sorts, stores and
    /// instantiates them.
    /// </summary>
    void SetupQuests()
    {
        SetQuestsHidden(false);

        List<QuestType> chosenQuestList = new List<QuestType>();

        if (SausageSoccerPrefs.skipMenu && SausageSoccerPrefs.questOverrides.Length > 0)
        {
            chosenQuestList.AddRange(SausageSoccerPrefs.questOverrides);
        }
        else if (_savedDayQuestTypes.Count > 0)
        {
            chosenQuestList = _savedDayQuestTypes.ToList();
            _savedDayQuestTypes.Clear();
        }

        // Random draw: the shuffled prefabs are taken in turn, skipping quests ever completed,
        // quests that share any character with one already chosen, and quests whose required biome
        // is not yet unlocked, and the draw stops at NumQuestsSpawnedPerDay.
        if (chosenQuestList.Count == 0)
        {
            List<KeyValuePair<QuestType, StoryQuest>> picks = _storyQuestPrefabMap.ToList();
            picks.Shuffle();
            foreach (KeyValuePair<QuestType, StoryQuest> kvp in picks)
            {
                if (_questTypesCompleteTotal.Contains(kvp.Key))
                {
                    continue;
                }
                if (AnyCharacterOverlaps(chosenQuestList, kvp.Value.GetCharacterSetups()))
                {
                    continue;
                }
                if (kvp.Value.requiredBiome != Biome.None && !AllowedBiomes().Contains(kvp.Value.requiredBiome))
                {
                    continue;
                }
                chosenQuestList.Add(kvp.Key);
                if (chosenQuestList.Count >= NumQuestsSpawnedPerDay)
                {
                    break;
                }
            }
        }

        // Sort keys: quests with more location overrides come first, and among equal counts the
        // order depends on whether the neighbor rule is BanSame.
        chosenQuestList = chosenQuestList.OrderByDescending((QuestType questType) =>
        {
            return _storyQuestPrefabMap[questType].GetQuestLocationOverrides().Length;
        }).ThenBy((QuestType questType) =>
        {
            return _storyQuestPrefabMap[questType].GetLocationNeighborRule() == StoryQuest.PlacementCondition.BanSame;
        }).ToList();

        // Stored so that a repeated StartQuestDay on the same day, or a reload, rebuilds this same
        // set.
        _savedDayQuestTypes = chosenQuestList.ToList();

        // Builds a list of the chosen types, separated by commas and newlines, for one debug log
        // entry.
        string s = string.Empty;
        for (int i = 0; i < chosenQuestList.Count; i++)
        {
            s += chosenQuestList[i].ToString() + ",\n";
        }
        Debug.Log(s);

        // Only the first spawned quest without a required biome gets one: the last allowed biome,
        // which is the most recently unlocked because AllowedBiomes lists them by rising value.
        // The change is made on the instantiated copy, so the prefab keeps Biome.None.
        bool lastBiome = false;

        for (int i = 0; i < chosenQuestList.Count; i++)
        {
            Quest q = GameObject.Instantiate(_storyQuestPrefabMap[chosenQuestList[i]]);
            if (!lastBiome && q.requiredBiome == Biome.None)
            {
                q.requiredBiome = AllowedBiomes().Last();
                lastBiome = true;
            }
            // Drops the (Clone) suffix that Unity appends to instantiated objects.
            q.name = q.name.Replace("(Clone)", string.Empty);
            q.transform.SetParent(_questRoot);
            // Add throws on a type already in the map; StartQuestDay clears the map first, and the
            // random draw takes each type at most once.
            _activeQuestMap.Add(chosenQuestList[i], q);
        }
    }

    /// <summary>
    /// Destroys every spawned quest object, empties the quest and NPC lists, and clears the quest
    /// in progress, which fires the change callback if one was set. It then stops all coroutines
    /// registered through StartQuestRoutine.
    /// </summary>
    public static void ClearQuests()
    {
        foreach (KeyValuePair<QuestType, Quest> kvp in Instance._activeQuestMap)
        {
            Destroy(kvp.Value.gameObject);
        }
        Instance._activeQuestMap.Clear();
        Instance._activeNPCs.Clear();
        QuestInProgress = null;

        for (int i = 0; i < Instance._questRoutines.Count; i++)
        {
            if (Instance._questRoutines[i] != null)
            {
                Instance.StopCoroutine(Instance._questRoutines[i]);
            }
        }
        Instance._questRoutines.Clear();
    }

    /// <summary>
    /// Returns true if any character in the candidate's setups also appears in the setups of a
    /// quest already chosen, which keeps one character out of two quests on the same day. An empty
    /// chosen list gives false.
    /// </summary>
    bool AnyCharacterOverlaps(List<QuestType> questTypes, Quest.CharacterSetup[] characterSetups)
    {
        for (int i = 0; i < questTypes.Count; i++)
        {
            QuestType tq = questTypes[i];
            Quest q = _storyQuestPrefabMap[tq];
            Quest.CharacterSetup[] qsetups = q.GetCharacterSetups();
            foreach (Quest.CharacterSetup qs_outer in characterSetups)
            {
                foreach (Quest.CharacterSetup qs_inner in qsetups)
                {
                    if (qs_outer.character == qs_inner.character)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The setter is private, so only MarkQuestStarted, MarkQuestCompleteRoutine, ClearQuests and
    /// ClearSave change the quest in progress. Assigning the same value does nothing and fires no
    /// callback.
    /// </summary>
    public static Quest QuestInProgress
    {
        get
        {
            return Instance._questInProgress;
        }
        private set
        {
            if (Instance._questInProgress != value)
            {
                Instance._questInProgress = value;
                Instance._hasQuestInProgress = Instance._questInProgress != null;
                ChangeQuestInProgressCallback();
            }
        }
    }

    public static bool HasQuestInProgress()
    {
        return Instance._hasQuestInProgress;
    }

    public static void MarkQuestStarted(Quest quest)
    {
        QuestInProgress = quest;
    }

    public static Coroutine MarkQuestComplete(Quest quest)
    {
        return Instance.StartCoroutine(Instance.MarkQuestCompleteRoutine(quest));
    }

    /// <summary>
    /// Clears the quest in progress and records the completion for today and for the whole save
    /// before any waiting, so the counts are already current while the UI plays.
    /// </summary>
    IEnumerator MarkQuestCompleteRoutine(Quest quest)
    {
        QuestInProgress = null;

        _questTypesCompleteToday.Add(quest.GetQuestType());
        _questTypesCompleteTotal.Add(quest.GetQuestType());

        // A quest type named Story_X maps to a stat named CompletedX. Types without a matching
        // GameStats name skip the per-quest and all-quests stats but still count toward
        // QuestsCompleted.
        string questCompleteStatName = quest.GetQuestType().ToString().Replace("Story_", "Completed");
        if (Enum.IsDefined(typeof(GameStats), questCompleteStatName))
        {
            GameStats gs = (GameStats)Enum.Parse(typeof(GameStats), questCompleteStatName);
            PlatformServices.GetGameSave().UpdateStat(gs, 1f);

            if (PlatformServices.CurrentPlatform.SupportsAchievements())
            {
                bool allComplete = true;
                StatGroup sg = PlatformServices.GetGameSave().GetGlobalStats();
                int completed = Mathf.FloorToInt(sg.GetStat(GameStats.CompletedAllQuests));
                // All stats from CompletedMiseryLovesCompany to CompletedFuryWorry must
                // exceed the current CompletedAllQuests count, and a missing stat fails the check.
                // With completed = 1, every quest needs a stat of at least 2, so each full sweep
                // of the quests is counted once.
                for (int i = (int)GameStats.CompletedMiseryLovesCompany; i <= (int)GameStats.CompletedFuryWorry; i++)
                {
                    float f = 0;
                    if (!sg.GetStats().TryGetValue(i, out f) || f <= completed)
                    {
                        allComplete = false;
                        break;
                    }
                }
                if (allComplete)
                {
                    PlatformServices.GetGameSave().UpdateStat(GameStats.CompletedAllQuests, 1f);
                }
            }
        }
        PlatformServices.GetGameSave().UpdateStat(GameStats.QuestsCompleted, 1f);

        // Pause is disallowed and players are locked with this object as the context, and both are
        // released after the quest-complete panel finishes.
        UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
        PlayerManager.SetPlayersLocked(true, this);

        // Computed before the waits, from a list that already includes this quest; e.g. the third
        // completion of the day sets it.
        bool lastQuest = GetQuestTypesCompleteToday().Count >= QuestsRequiredPerDay;

        yield return new WaitForSeconds(0.7f);
        GameSounds.PostEvent2D(GameSound.SFX_UI_QuestComplete);
        yield return UIManager.GetPanel<PanelQuest>().PlayQuestComplete(lastQuest);
        UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
        PlayerManager.SetPlayersLocked(false, this);
        // Each spawned player receives the quest's hat coins.
        for (int i = 0; i < PlayerManager.GetSpawnedPlayers().Count; i++)
        {
            PlayerManager.GetSpawnedPlayers()[i].ChangeHatCoinsSlow(quest.GetHatCoins());
        }

        // The routine waits for the end-of-day flow to finish before it ends.
        if (lastQuest)
        {
            yield return FinishQuestDay();
        }
    }

    /// <summary>
    /// Hides or shows every spawned quest at once by toggling their shared root.
    /// </summary>
    public static void SetQuestsHidden(bool setHidden)
    {
        Instance._questRoot.gameObject.SetActive(!setHidden);
    }

    /// <summary>
    /// Returns the biomes whose enum values run from 0 up to the current day, so day 2 yields the
    /// values 0, 1 and 2. The list is rebuilt only when the day has changed since the last call,
    /// and the same list object is returned each time.
    /// </summary>
    public static List<Biome> AllowedBiomes()
    {
        if (Instance._lastCheckedCurrentDay != GetCurrentDay())
        {
            Instance._allowedBiomes.Clear();
            for (int i = 0; i <= GetCurrentDay(); i++)
            {
                Instance._allowedBiomes.Add((Biome)i);
            }
            Instance._lastCheckedCurrentDay = GetCurrentDay();
        }

        return Instance._allowedBiomes;
    }

    /// <summary>
    /// True when the arena's biome is unlocked; scenes without a biome map to Biome.None and pass
    /// only if that value is among the unlocked ones.
    /// </summary>
    public static bool IsArenaAllowed(GameScenes arena)
    {
        return AllowedBiomes().Contains(GetAssociatedBiome(arena));
    }

    /// <summary>
    /// Reverse of GetAssociatedBiome; Biome.None and any other value give the Kabob arena loader.
    /// </summary>
    public static GameScenes GetBiomeAssociatedArena(Biome biome)
    {
        switch (biome)
        {
            case Biome.Desert: return GameScenes.ArenaLoader_Desert;
            case Biome.Sea: return GameScenes.ArenaLoader_Sea;
            case Biome.Jungle: return GameScenes.ArenaLoader_Jungle;
            case Biome.Hollywood: return GameScenes.ArenaLoader_Hollywood;
        }
        return GameScenes.ArenaLoader_Kabob;
    }

    /// <summary>
    /// Linear search over the registered location tags that returns the first match, or null if
    /// none matches.
    /// </summary>
    public static QuestLocationTag GetLocationTag(QuestLocation questLocation)
    {
        List<QuestLocationTag> locationList = TagManager.GetTagList<QuestLocationTag>();
        for (int i = 0; i < locationList.Count; i++)
        {
            if (locationList[i].GetLocation() == questLocation)
            {
                return locationList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches shuffled location tags that are not in use and lie in an unlocked biome, keeping
    /// those with at least one free non-Player1 sub-location and every sub-location off camera.
    /// Random returns the first such tag. Nearest and any other sort type scan all tags and return
    /// the one closest to, or farthest from, the camera focus point.
    /// </summary>
    public static QuestLocationTag GetOffscreenLocationTag(LocationSortType sortType = LocationSortType.Random)
    {
        QuestLocationTag closestTag = null;
        float closestDistance = float.PositiveInfinity;
        QuestLocationTag farthestTag = null;
        float farthestDistance = float.NegativeInfinity;

        List<QuestLocationTag> locationList = TagManager.GetTagList<QuestLocationTag>();
        locationList.Shuffle();
        for (int i = 0; i < locationList.Count; i++)
        {
            if (locationList[i].InUse())
            {
                continue;
            }
            if (!AllowedBiomes().Contains(locationList[i].GetBiome()))
            {
                continue;
            }
            bool anySpawnPoint = false;
            bool allOffscreen = true;
            for (int j = 0; j < locationList[i].GetSubLocationTags().Length; j++)
            {
                var subLocation = locationList[i].GetSubLocationTags()[j];
                // The loop stops at the first on-camera sub-location, so a free spawn point listed
                // after it is not seen; such a tag is rejected anyway because it is not all
                // offscreen.
                if (subLocation.GetSubLocation() != QuestSubLocation.Player1 && !subLocation.used) { anySpawnPoint = true; }
                if (!CameraManager.IsOffscreen(locationList[i].GetSubLocationTags()[j].transform.position))
                {
                    allOffscreen = false;
                    break;
                }
            }
            if (!anySpawnPoint)
            {
                continue;
            }
            if (allOffscreen)
            {
                if (sortType == LocationSortType.Random)
                {
                    return locationList[i];
                }

                float d = Vector3.Distance(locationList[i].transform.position, CameraManager.GetFocusPoint());
                if (d < closestDistance)
                {
                    closestDistance = d;
                    closestTag = locationList[i];
                }
                if (d > farthestDistance)
                {
                    farthestDistance = d;
                    farthestTag = locationList[i];
                }
            }
        }

        // Random mode reaches this point only when nothing qualified; farthestTag is never set in
        // that mode, so the method returns null.
        if (sortType == LocationSortType.Random)
        {
            Debug.Log("No random offscreen location found");
        }
        return sortType == LocationSortType.Nearest ? closestTag : farthestTag;
    }

    /// <summary>
    /// Returns a random location tag that is not in use, ignoring biome, or null when all are
    /// taken.
    /// </summary>
    public static QuestLocationTag GetOpenLocationTag()
    {
        List<QuestLocationTag> locationList = TagManager.GetTagList<QuestLocationTag>();
        locationList.Shuffle();
        for (int i = 0; i < locationList.Count; i++)
        {
            if (!locationList[i].InUse())
            {
                return locationList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches the biome by name: a tag qualifies when its location's enum name contains the
    /// biome's name.
    /// </summary>
    public static QuestLocationTag GetOpenLocationTagInBiome(Biome biome)
    {
        List<QuestLocationTag> locationList = TagManager.GetTagList<QuestLocationTag>();
        locationList.Shuffle();
        string b = biome.ToString();
        for (int i = 0; i < locationList.Count; i++)
        {
            if (!locationList[i].InUse())
            {
                if (locationList[i].GetLocation().ToString().Contains(b))
                {
                    return locationList[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the tag closest to the position; a tie keeps the earlier tag, and an empty tag list
    /// gives null.
    /// </summary>
    public static QuestLocationTag GetNearestLocationTag(Vector3 position)
    {
        List<QuestLocationTag> locationList = TagManager.GetTagList<QuestLocationTag>();
        QuestLocationTag closestTag = null;
        float closestDistance = float.PositiveInfinity;
        for (int i = 0; i < locationList.Count; i++)
        {
            float d = Vector3.Distance(position, locationList[i].transform.position);
            if (d < closestDistance)
            {
                closestDistance = d;
                closestTag = locationList[i];
            }
        }
        return closestTag;
    }

    /// <summary>
    /// Rebuilds the shared list from each active quest's NPCs on every call, so a list kept from an
    /// earlier call changes under whoever holds it.
    /// </summary>
    public static List<PlayerNPCInput> GetActiveNPCs()
    {
        Instance._activeNPCs.Clear();
        foreach (KeyValuePair<QuestType, Quest> kvp in Instance._activeQuestMap)
        {
            List<PlayerNPCInput> npcs = kvp.Value.GetNPCs();
            for (int i = 0; i < npcs.Count; i++)
            {
                Instance._activeNPCs.Add(npcs[i]);
            }
        }
        return Instance._activeNPCs;
    }

    /// <summary>
    /// Returns the stored friend list itself, or null when the character has no entry.
    /// </summary>
    public static List<CharacterType> GetNPCFriendList(CharacterType character)
    {
        for (int i = 0; i < Instance._npcFriends.Count; i++)
        {
            if (Instance._npcFriends[i].enumType == character)
            {
                return Instance._npcFriends[i].friends;
            }
        }
        return null;
    }

    public static Dictionary<CharacterType, int> GetNPCInteractions()
    {
        return Instance._npcInteractions;
    }

    /// <summary>
    /// Increments either the help or the hurt count for the character, and always its total
    /// interaction count, first adding zero entries for characters not seen before.
    /// </summary>
    public static void InteractWithNPC(CharacterType character, bool help)
    {
        Dictionary<CharacterType, int> helpsHurts = help ? Instance._npcHelps : Instance._npcHurts;
        if (!helpsHurts.ContainsKey(character)) { helpsHurts.Add(character, 0); }
        helpsHurts[character]++;

        if (!Instance._npcInteractions.ContainsKey(character)) { Instance._npcInteractions.Add(character, 0); }
        Instance._npcInteractions[character]++;
    }

    /// <summary>
    /// Share of helps among all recorded helps and hurts; e.g. 3 helps and 1 hurt give 0.75. With
    /// no interactions it returns 0 instead of dividing by zero.
    /// </summary>
    public static float GetHelpRatio()
    {
        int helps = 0;
        foreach (var kvp in Instance._npcHelps) { helps += kvp.Value; }
        int hurts = 0;
        foreach (var kvp in Instance._npcHurts) { hurts += kvp.Value; }
        if (helps + hurts == 0)
        {
            return 0f;
        }
        return helps / (float)(helps + hurts);
    }

    public static bool GetEnteredFinale()
    {
        return Instance._enteredFinale;
    }

    public static ChatDialogueCache GetChatDialogueCache()
    {
        return Instance._chatDialogueCache;
    }

    /// <summary>
    /// Resets the adventure progress kept here and, if platform services exist, the platform's
    /// adventure stats. QuestInProgress is cleared last, which fires the change callback if a quest
    /// was set.
    /// </summary>
    public static void ClearSave()
    {
        Instance._currentDay = 0;
        Instance._enteredFinale = false;
        Instance._savedDayQuestTypes.Clear();
        Instance._questTypesCompleteTotal.Clear();
        Instance._questTypesCompleteToday.Clear();
        Instance._lastTrackersExploredCount = -1;
        Instance._exploredTrackers.Clear();
        Instance._npcInteractions.Clear();
        Instance._npcHelps.Clear();
        Instance._npcHurts.Clear();

        if (PlatformServices.DoesExist())
        {
            PlatformServices.GetGameSave().GetAdventureStats().Clear();
        }

        QuestInProgress = null;
    }

    /// <summary>
    /// Writes everything under an Adventure object: the day and finale flag as strings; completed
    /// quests, current-day quests and explored trackers as arrays of enum names; helps and hurts as
    /// arrays of Key/Value objects; then the progress store. Current-day quests are taken from the
    /// spawned quest map.
    /// </summary>
    public void Save(SimpleJSON.JSONNode node)
    {
        node["Adventure"]["CurrentDay"] = _currentDay.ToString();
        node["Adventure"]["EnteredFinale"] = _enteredFinale.ToString();

        for (int i = 0; i < _questTypesCompleteTotal.Count; i++)
        {
            node["Adventure"]["CompletedQuestsTotal"][i] = _questTypesCompleteTotal[i].ToString();
        }

        for (int i = 0; i < _questTypesCompleteToday.Count; i++)
        {
            node["Adventure"]["CompletedQuestsToday"][i] = _questTypesCompleteToday[i].ToString();
        }

        int counter = 0;
        foreach (KeyValuePair<QuestType, Quest> kvp in _activeQuestMap)
        {
            node["Adventure"]["CurrentDayQuests"][counter++] = kvp.Key.ToString();
        }

        for (int i = 0; i < _exploredTrackers.Count; i++)
        {
            node["Adventure"]["ExploredTrackers"][i] = _exploredTrackers[i].ToString();
        }

        counter = 0;
        foreach (var kvp in _npcInteractions)
        {
            node["Adventure"]["NPCInteractions"][counter] = kvp.Key.ToString();
            node["Adventure"]["NPCInteractions"][counter++] = kvp.Value.ToString();
        }
        counter = 0;
        foreach (var kvp in _npcHelps)
        {
            node["Adventure"]["NPCHelps"][counter]["Key"] = kvp.Key.ToString();
            node["Adventure"]["NPCHelps"][counter++]["Value"] = kvp.Value.ToString();
        }
        counter = 0;
        foreach (var kvp in _npcHurts)
        {
            node["Adventure"]["NPCHurts"][counter]["Key"] = kvp.Key.ToString();
            node["Adventure"]["NPCHurts"][counter++]["Value"] = kvp.Value.ToString();
        }

        Progress.Save(node);
    }

    /// <summary>
    /// Reads the layout that Save writes. Enum names that no longer parse are skipped, so renamed
    /// or removed types drop out of the save instead of failing the load.
    /// </summary>
    public void Load(SimpleJSON.JSONNode node)
    {
        _currentDay = node["Adventure"]["CurrentDay"].AsInt;
        _enteredFinale = node["Adventure"]["EnteredFinale"].AsBool;

        _questTypesCompleteTotal.Clear();
        for (int i = 0; i < node["Adventure"]["CompletedQuestsTotal"].Count; i++)
        {
            string s = node["Adventure"]["CompletedQuestsTotal"][i];
            if (Enum.IsDefined(typeof(QuestType), s))
            {
                _questTypesCompleteTotal.Add((QuestType)Enum.Parse(typeof(QuestType), s));
            }
        }

        _questTypesCompleteToday.Clear();
        for (int i = 0; i < node["Adventure"]["CompletedQuestsToday"].Count; i++)
        {
            string s = node["Adventure"]["CompletedQuestsToday"][i];
            if (Enum.IsDefined(typeof(QuestType), s))
            {
                _questTypesCompleteToday.Add((QuestType)Enum.Parse(typeof(QuestType), s));
            }
        }

        _savedDayQuestTypes.Clear();
        for (int i = 0; i < node["Adventure"]["CurrentDayQuests"].Count; i++)
        {
            string s = node["Adventure"]["CurrentDayQuests"][i];
            if (Enum.IsDefined(typeof(QuestType), s))
            {
                _savedDayQuestTypes.Add((QuestType)Enum.Parse(typeof(QuestType), s));
            }
        }

        _exploredTrackers.Clear();
        for (int i = 0; i < node["Adventure"]["ExploredTrackers"].Count; i++)
        {
            string s = node["Adventure"]["ExploredTrackers"][i];
            if (Enum.IsDefined(typeof(ExploreTracker), s))
            {
                // Routed through MarkTrackerExplored, so duplicates are ignored and the fully
                // explored stat can be reported on load.
                MarkTrackerExplored((ExploreTracker)Enum.Parse(typeof(ExploreTracker), s));
            }
        }

        _npcHelps.Clear();
        for (int i = 0; i < node["Adventure"]["NPCHelps"].Count; i++)
        {
            string s = node["Adventure"]["NPCHelps"][i]["Key"];
            if (Enum.IsDefined(typeof(CharacterType), s))
            {
                // A character repeated in the saved array would make Dictionary.Add throw.
                _npcHelps.Add((CharacterType)Enum.Parse(typeof(CharacterType), s), node["Adventure"]["NPCHelps"][i]["Value"].AsInt);
            }
        }
        _npcHurts.Clear();
        for (int i = 0; i < node["Adventure"]["NPCHurts"].Count; i++)
        {
            string s = node["Adventure"]["NPCHurts"][i]["Key"];
            if (Enum.IsDefined(typeof(CharacterType), s))
            {
                _npcHurts.Add((CharacterType)Enum.Parse(typeof(CharacterType), s), node["Adventure"]["NPCHurts"][i]["Value"].AsInt);
            }
        }
        // Interaction totals are rebuilt as helps plus hurts per character instead of being read
        // back; e.g. 2 helps and 1 hurt give 3.
        _npcInteractions.Clear();
        foreach (var kvp in _npcHelps)
        {
            _npcInteractions.Add(kvp.Key, kvp.Value);
        }
        foreach (var kvp in _npcHurts)
        {
            if (!_npcInteractions.ContainsKey(kvp.Key))
            {
                _npcInteractions.Add(kvp.Key, kvp.Value);
            }
            else
            {
                _npcInteractions[kvp.Key] += kvp.Value;
            }
        }

        Progress.Load(node);
    }

    /// <summary>
    /// Editor context-menu entry that logs the progress store.
    /// </summary>
    [ContextMenu("Log Progress")]
    public void LogProgress()
    {
        _progress.Log();
    }
}
