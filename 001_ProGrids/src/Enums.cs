/// <summary>
/// Shared enumerations. Members without explicit numbers are numbered from zero in declaration
/// order, so inserting or reordering them changes their values, and the first member is the value
/// of an unassigned field. The explicitly numbered enums group related members into numeric bands
/// with gaps, so a new member can take a free value without shifting the others. In Biome,
/// CharacterType, ExploreTracker and GameSound the None member sits outside the range of all the
/// real values. CompareType is the set of operators that CompareUtils switches on.
/// </summary>
public enum AwardType
{
    /// <summary>
    /// Athleticism is the first member, so it is 0 and equals default(AwardType).
    /// </summary>
    Athleticism,
    Sportsmanship,
    Curiosity,
    Style,
}

public enum Biome
{
    /// <summary>
    /// The biomes step by one from 0 to 4, and None at 1000 leaves 5 to 999 free for further
    /// biomes.
    /// </summary>
    Hub = 0,
    Jungle = 1,
    Sea = 2,
    Desert = 3,
    Hollywood = 4,
    None = 1000,
}

public enum BoneLocation
{
    SpineMiddle,
    Head,
    Hand,
    Mouth,
    /// <summary>
    /// None is last at 4, so adding a member before it moves None to 5.
    /// </summary>
    None,
}

public enum BuildMode
{
    /// <summary>
    /// Release is 0, so a BuildMode field holds Release until it is assigned.
    /// </summary>
    Release,
    Dev,
}

public enum CharacterType
{
    /// <summary>
    /// Scout through Dirk are 0 to 13 in order, so inserting a character mid-list shifts every
    /// later one, while None stays pinned at 10000.
    /// </summary>
    Scout,
    Peck,
    Piotr,
    Jaws,
    Omnibus,
    Hedgie,
    Allie,
    Remmy,
    Young,
    BonBon,
    Spit,
    Flop,
    Sniff,
    Dirk,
    None = 10000,
}

public enum CompareDataType
{
    /// <summary>
    /// Names the three operand kinds, int, float and bool, for which CompareUtils has CompareTo
    /// overloads.
    /// </summary>
    Int,
    Float,
    Bool,
}

/// <summary>
/// In CompareUtils, GEqual maps to &gt;= and LEqual to &lt;=. The bool overload honours only Equal
/// and NotEqual and returns false for the four ordering members.
/// </summary>
public enum CompareType
{
    Greater,
    GEqual,
    Less,
    LEqual,
    Equal,
    NotEqual,
}

public enum EmoteType
{
    /// <summary>
    /// None is first, so it is 0 and the default, and the nine emotions follow as 1 to 9. Each
    /// emotion name also appears as an SFX_UI_Emote_ member of GameSound with an unrelated number;
    /// for example, Angry is 2 here and 615 there.
    /// </summary>
    None,
    Love,
    Angry,
    Fear,
    Embarass,
    Excite,
    Glamour,
    Surprise,
    Sad,
    Anxious,
}

public enum ExploreTracker
{
    /// <summary>
    /// None is -1, below every point. The points are banded by name prefix: Hub 50 to 80, Jungle
    /// 300 to 410, Sea 600 to 710, Desert 900 to 930 and Hollywood 1200 to 1380, mostly ten apart.
    /// </summary>
    None = -1,
    HubFront = 50,
    HubCenter = 60,
    HubLeft = 70,
    HubRight = 80,
    JungleEntrance = 300,
    JungleForkLeft = 310,
    JungleBugMuseum = 320,
    JungleForkRight = 330,
    JungleUpRamp = 340,
    JungleVentClearing = 350,
    JungleFrontTreeTops = 360,
    JungleBackTreeTops = 370,
    JungleBackRamp = 380,
    JungleBackUnderbrush = 390,
    JunglePitFall = 400,
    JunglePitExit = 410,
    SeaEntrance = 600,
    SeaLeftFork = 610,
    SeaAquariumEntrance = 620,
    SeaTetherball = 630,
    SeaSwingset = 640,
    /// <summary>
    /// At 645 this sits between 640 and 650 instead of on the usual step of ten, so it slots in
    /// without renumbering its neighbours.
    /// </summary>
    SeaLeftMidShore = 645,
    SeaJungleCorner = 650,
    SeaRightFork = 660,
    SeaRightFork2 = 670,
    SeaRightAlcove = 680,
    SeaRightFork3 = 690,
    SeaRockPlatform = 700,
    SeaDocks = 710,
    DesertEntrance = 900,
    DesertFork = 910,
    DesertForkUpHill = 920,
    DesertForkJunkyardEntrance = 930,
    HollywoodEntranceMid = 1200,
    HollywoodEntranceLeft = 1210,
    HollywoodStables = 1220,
    HollywoodMusicVenue = 1230,
    HollywoodMusicVenueRoof = 1240,
    HollywoodEntranceAlley = 1250,
    HollywoodMoonLanding = 1260,
    HollywoodMoonLandingRoof = 1270,
    HollywoodEndAlleyLeft = 1280,
    HollywoodEndAlleyRight = 1290,
    HollywoodMusicVenueRear = 1300,
    HollywoodLotEntrance = 1310,
    HollywoodCateringTent = 1320,
    HollywoodCastleEntrance = 1330,
    HollywoodCastle = 1340,
    HollywoodCastleRoof = 1350,
    HollywoodSign = 1360,
    HollywoodWaterTower = 1370,
    HollywoodTinyTokyoEntrance = 1380,
}

public enum FacingMode
{
    /// <summary>
    /// FacePlayer is 0, so it is the default facing.
    /// </summary>
    FacePlayer,
    FaceForward,
    Stay,
}

public enum FinaleCameraType
{
    Speaker,
    Contestant,
    Everyone,
    TieBreaker,
}

public enum FinaleDirkDialogue
{
    Welcome,
    PumpUp,
    TiePause,
    TieAnnounce,
    TieBreakOver,
}

public enum FinalePlayerPose
{
    /// <summary>
    /// SpeakerStand is 0 here but 1 in FinaleVFXPose. The two enums share the name without sharing
    /// a value, and C# will not convert one to the other implicitly.
    /// </summary>
    SpeakerStand,
    MedalFirstPlace,
    MedalSecondPlace,
    MedalThirdPlace,
    TieBreakerLeft,
    TieBreakerRight,
}

public enum FinaleVFXPose
{
    StageFront,
    SpeakerStand,
    MedalStand,
}

/// <summary>
/// Sounds are banded by prefix: Music below 100, collision and footstep 100 to 160, Misc 170 to
/// 271, Mode 300 to 341, Player 450 to 470, UI 550 to 623, AQ, JK, TT and OW 800 to 1646,
/// Instrument 2500 to 2601, and Commentary 10000 to 10045. NONE at 100000 lies above all of them
/// and is spelled in capitals, unlike the None members of the other enums.
/// </summary>
public enum GameSound
{
    Music_Aquarium = 0,
    Music_BugMuseum = 1,
    Music_MainMenu = 2,
    Music_GenericMenu = 3,
    Music_Junkyard = 4,
    Music_TinyTokyo = 5,
    Music_OverworldHub = 6,
    Music_OverworldJungle = 7,
    Music_OverworldBeach = 8,
    Music_OverworldDesert = 9,
    Music_OverworldHollywood = 10,
    Music_EndOfDayIntro = 15,
    Music_FinaleFanfare = 16,
    Music_Finale = 17,
    Music_Credits = 18,
    Music_SettingsTest = 20,
    /// <summary>
    /// The Fast tracks 30 to 45 share names with tracks 1, 0, 4 and 5 but are not a fixed offset
    /// from them, so one value can't be derived from the other by adding a constant.
    /// </summary>
    Music_BugMuseumFast = 30,
    Music_AquariumFast = 35,
    Music_JunkyardFast = 40,
    Music_TinyTokyoFast = 45,

    SFX_Collision_Body = 100,
    SFX_Collision_Hard = 110,
    SFX_Collision_Soft = 111,
    SFX_Collision_Water = 112,

    SFX_Footstep_Hard = 150,
    SFX_Footstep_Soft = 160,

    SFX_Misc_TrashBotFootstep = 170,
    SFX_Misc_TrashBotChomp = 171,
    SFX_Misc_TrashBotBelch = 172,
    SFX_Misc_ScoreGoal = 175,
    SFX_Misc_SmokePoof = 176,
    SFX_Misc_LootBoxJingle = 177,
    SFX_Misc_BookRustle = 178,
    SFX_Misc_LootBoxSmack = 179,
    SFX_Misc_WaterSplash = 180,
    SFX_Misc_UnlockFinish = 181,
    SFX_Misc_BubblePop = 182,

    SFX_Misc_LongyBugHit = 185,
    SFX_Misc_LongyBugBuzz = 186,
    SFX_Misc_RhinoBugThrow = 188,
    SFX_Misc_CrabHit = 190,

    /// <summary>
    /// Unlock step n is 190 + n, so step 3 is 193. The synced steps below follow as 199 + n, so
    /// synced step 3 is 202.
    /// </summary>
    SFX_Misc_UnlockStep1 = 191,
    SFX_Misc_UnlockStep2 = 192,
    SFX_Misc_UnlockStep3 = 193,
    SFX_Misc_UnlockStep4 = 194,
    SFX_Misc_UnlockStep5 = 195,
    SFX_Misc_UnlockStep6 = 196,
    SFX_Misc_UnlockStep7 = 197,
    SFX_Misc_UnlockStep8 = 198,
    SFX_Misc_UnlockStep9 = 199,

    SFX_Misc_UnlockSyncedStep1 = 200,
    SFX_Misc_UnlockSyncedStep2 = 201,
    SFX_Misc_UnlockSyncedStep3 = 202,
    SFX_Misc_UnlockSyncedStep4 = 203,
    SFX_Misc_UnlockSyncedStep5 = 204,
    SFX_Misc_UnlockSyncedStep6 = 205,
    SFX_Misc_UnlockSyncedStep7 = 206,
    SFX_Misc_UnlockSyncedStep8 = 207,
    SFX_Misc_UnlockSyncedStep9 = 208,

    SFX_Misc_GustZone = 210,
    SFX_Misc_PunchingBag = 211,
    SFX_Misc_LockerHit = 212,

    SFX_Misc_DrumRoll = 215,

    SFX_Misc_Fireworks = 220,
    SFX_Misc_MinorSuccess = 225,

    SFX_Misc_TargetBreak = 230,
    SFX_Misc_ConfettiPop = 240,
    SFX_Misc_GymWeightHit = 245,
    SFX_Misc_BasketballBounce = 250,
    SFX_Misc_BasketballNetSwish = 251,
    SFX_Misc_BaseballBatCrack = 255,
    SFX_Misc_CrateHit = 260,
    SFX_Misc_ParkingConeHit = 265,

    SFX_Misc_BridgeStep = 270,
    SFX_Misc_Dig = 271,

    SFX_Mode_CoinHit = 300,
    SFX_Mode_CoinPickup = 301,

    SFX_Mode_CTFPickup = 310,
    SFX_Mode_CTFDrop = 311,
    SFX_Mode_CTFScore = 312,

    SFX_Mode_PaintFloor = 325,
    SFX_Mode_PaintFace = 326,
    SFX_Mode_PaintPound = 327,

    SFX_Mode_TimeRunningOut = 340,
    SFX_Mode_MatchFinished = 341,

    SFX_Player_EndGroundPound = 450,
    SFX_Player_HitDash = 451,
    SFX_Player_Jump = 452,
    SFX_Player_StartDash = 453,
    SFX_Player_StartGroundPound = 454,

    SFX_Player_Speaking = 470,

    SFX_UI_Click = 550,
    SFX_UI_Confirm = 551,
    SFX_UI_Deny = 552,
    SFX_UI_Move = 553,
    SFX_UI_PauseOpen = 560,
    SFX_UI_PauseClosed = 561,

    SFX_UI_Countdown = 575,
    SFX_UI_FillMeter_Low = 580,
    SFX_UI_FillMeter_Medium = 581,
    SFX_UI_FillMeter_Full = 582,
    SFX_UI_MeterStop_Unfilled = 583,
    SFX_UI_MeterStop_Filled = 584,

    SFX_UI_QuestComplete = 585,
    SFX_UI_ChangeCoins = 586,

    /// <summary>
    /// Dialogue sounds run from 590 to 603 in an order of their own. Piotr is 591 here but 2 in
    /// CharacterType, and Peck is 592 here against 1 there, so neither numbering maps onto the
    /// other by an offset.
    /// </summary>
    SFX_UI_Dialogue_Scout = 590,
    SFX_UI_Dialogue_Piotr = 591,
    SFX_UI_Dialogue_Peck = 592,
    SFX_UI_Dialogue_Allie = 593,
    SFX_UI_Dialogue_BonBon = 594,
    SFX_UI_Dialogue_Sniff = 595,
    SFX_UI_Dialogue_Young = 596,
    SFX_UI_Dialogue_Flop = 597,
    SFX_UI_Dialogue_Remmy = 598,
    SFX_UI_Dialogue_Jaws = 599,
    SFX_UI_Dialogue_Hedgie = 600,
    SFX_UI_Dialogue_Spit = 601,
    SFX_UI_Dialogue_Dirk = 602,
    SFX_UI_Dialogue_Robot = 603,

    /// <summary>
    /// Emote sounds 615 to 623 are in alphabetical order, not in EmoteType order.
    /// </summary>
    SFX_UI_Emote_Angry = 615,
    SFX_UI_Emote_Anxious = 616,
    SFX_UI_Emote_Embarass = 617,
    SFX_UI_Emote_Excite = 618,
    SFX_UI_Emote_Fear = 619,
    SFX_UI_Emote_Glamour = 620,
    SFX_UI_Emote_Love = 621,
    SFX_UI_Emote_Sad = 622,
    SFX_UI_Emote_Surprise = 623,

    SFX_Dialogue_SettingsTest = 700,

    SFX_AQ_TentaclePoke = 800,
    SFX_AQ_Ambience = 801,

    SFX_JK_Ambience = 900,
    SFX_JK_CarHit = 901,
    SFX_JK_GarbageHit = 902,
    SFX_JK_RadioSpawn = 910,
    SFX_JK_ToiletSpawn = 911,
    SFX_JK_LampSpawn = 912,
    SFX_JK_PipeSpit = 913,

    SFX_TT_BuildingHit = 1100,
    SFX_TT_BuildingDestroy = 1101,
    SFX_TT_TreeRustle = 1102,
    SFX_TT_TaxiHonk = 1103,
    SFX_TT_TrainTrack = 1104,
    SFX_TT_BuildingRepair = 1105,
    SFX_TT_AmbulanceSiren = 1106,

    SFX_TT_Ambience = 1199,

    SFX_OW_Jungle_Ambience = 1500,
    SFX_OW_JungleBack_Ambience = 1501,

    SFX_OW_Sea_Ambience = 1510,
    SFX_OW_SeaShore_Ambience = 1511,

    SFX_OW_Desert_Ambience = 1520,

    SFX_OW_Hollywood_Ambience = 1530,

    SFX_OW_Hub_Ambience = 1540,
    SFX_OW_HatShop_Ambience = 1550,
    SFX_OW_GymTutorial_Ambience = 1560,
    SFX_OW_UnlockHall_Ambience = 1570,

    SFX_OW_SwingCreak = 1600,
    SFX_OW_ManCannon = 1601,

    SFX_OW_BookOpen = 1605,

    SFX_OW_HatPlacement = 1610,
    SFX_OW_HatMachine = 1611,

    SFX_OW_BridgeCreak = 1612,

    SFX_OW_MoonLanderHit = 1630,
    SFX_OW_MoonLowGravOn = 1632,
    SFX_OW_MoonLowGravOff = 1633,

    SFX_OW_HayBaleHit = 1640,
    SFX_OW_SaloonDoor = 1642,
    SFX_OW_BalloonHit = 1644,
    SFX_OW_Fireplace = 1646,

    SFX_Instrument_SaxRiff = 2500,
    SFX_Instrument_SaxRiffUp = 2501,
    SFX_Instrument_SaxRiffDown = 2502,
    SFX_Instrument_BongoHard = 2503,
    SFX_Instrument_BongoMedium = 2504,
    SFX_Instrument_BongoSoft = 2505,
    SFX_Instrument_Harp = 2506,
    SFX_Instrument_GongHard = 2507,
    SFX_Instrument_GongMedium = 2508,
    SFX_Instrument_GongSoft = 2509,
    SFX_Instrument_Microphone = 2550,
    SFX_Instrument_PianoA = 2560,
    SFX_Instrument_PianoB = 2561,
    SFX_Instrument_PianoC = 2562,
    SFX_Instrument_PianoD = 2563,

    SFX_Instrument_DrumCrash = 2580,
    SFX_Instrument_DrumHiHat = 2581,
    SFX_Instrument_DrumSnare = 2583,
    SFX_Instrument_DrumTom = 2584,

    SFX_Instrument_AcousticGuitar = 2600,
    SFX_Instrument_ElectricGuitar = 2601,

    SFX_SettingsTest = 8000,

    SFX_Commentary_OverworldIdea = 10000,
    SFX_Commentary_AdventureModeStructure = 10005,
    SFX_Commentary_AquariumRemake = 10010,
    SFX_Commentary_HollywoodInteriors = 10015,
    SFX_Commentary_MultiplicativeDesign = 10020,
    SFX_Commentary_HeadSwingingMechanic = 10025,
    SFX_Commentary_GettingIntoGames = 10030,
    SFX_Commentary_GameIdeaOrigins = 10035,
    SFX_Commentary_FunBugs = 10040,
    SFX_Commentary_OverworldIteration = 10045,

    NONE = 100000,
}

/// <summary>
/// GameStats has no None member, so an unassigned field reads as Jumps, which is 0. Stats are
/// banded: jumps through head-swinging 0 to 160, soccer, flag, tag, death, paint and coin stats 250
/// to 610, smacks, touching and idle 1500 to 1540, matches and unlocks 1700 to 1714, quests 2500 to
/// 2575, and the remaining named feats 3000 to 3018.
/// </summary>
public enum GameStats
{
    Jumps = 0,

    Pounds = 30,

    Dashes = 40,

    DashHits = 80,
    PoundHits = 90,

    HitByDashes = 100,
    HitByPounds = 110,

    DistanceTraveled = 150,
    TimeSwingingHead = 160,

    SoccerGoals = 250,
    SoccerOwnGoals = 255,
    SoccerBlocks = 260,
    SoccerShots = 270,

    FlagsCaptured = 350,
    FlagsDropped = 360,
    TimeCarryingFlag = 370,
    FlagsReturned = 380,

    OthersTagged = 450,
    HitByTag = 460,
    TimeTagged = 470,

    Deaths = 500,
    Suicides = 510,
    DashKills = 520,
    PoundKills = 530,

    PaintUsed = 550,
    PaintBallHits = 560,

    CoinsDropped = 600,
    CoinsCollected = 610,

    WallSmacks = 1500,
    FloorSmacks = 1510,
    BodySmacks = 1520,
    TimeTouchingOthers = 1530,
    TimeIdle = 1540,

    MatchesPlayed = 1700,
    MatchesWon = 1705,
    /// <summary>
    /// NonHatsUnlocked at 1709 sits just below AnythingsUnlocked, which leaves 1711 to 1714 for
    /// CharactersUnlocked through ArenasUnlocked.
    /// </summary>
    NonHatsUnlocked = 1709,
    AnythingsUnlocked = 1710,
    CharactersUnlocked = 1711,
    HatsUnlocked = 1712,
    SkinsUnlocked = 1713,
    ArenasUnlocked = 1714,

    QuestsCompleted = 2500,
    /// <summary>
    /// Per-quest completions run consecutively from 2550 to 2575, 26 members in all, after
    /// QuestsCompleted at 2500.
    /// </summary>
    CompletedMiseryLovesCompany = 2550,
    CompletedPiotrsSecret = 2551,
    CompletedOutfitOutrun = 2552,
    CompletedSpitsPoem = 2553,
    CompletedTheLastHotdog = 2554,
    CompletedCastAway = 2555,
    CompletedBuriedTreasure = 2556,
    CompletedChallengeChaser = 2557,
    CompletedExpertAdvice = 2558,
    CompletedBashfulBirthday = 2559,
    CompletedHideAndScout = 2560,
    CompletedSneakSuit = 2561,
    CompletedBadWrap = 2562,
    CompletedPeculiarPackage = 2563,
    CompletedRapRevisionist = 2564,
    CompletedRaceHorse = 2565,
    CompletedFashionBashin = 2566,
    CompletedGottaSlowDown = 2567,
    CompletedSadShopper = 2568,
    CompletedArtIsSuffering = 2569,
    CompletedProblematicPoem = 2570,
    CompletedMixtapeMixup = 2571,
    CompletedSchemeTeam = 2572,
    CompletedLostAndFound = 2573,
    CompletedMakeoverTakeover = 2574,
    CompletedFuryWorry = 2575,

    /// <summary>
    /// These run from 3000 to 3018 without gaps, so the next free value after UnlockAllSkins is
    /// 3019.
    /// </summary>
    StartedBand = 3000,
    BasketballInHoop = 3001,
    OverworldFullyExplored = 3002,
    HeldUpGamePickingHat = 3003,
    CompletedAllQuests = 3004,
    LadybugKnockout = 3005,
    WinAdventureMode = 3006,
    LoseAdventureMode = 3007,
    CompleteAdventureMode = 3008,
    StartAdditionalSeason = 3009,
    JumpBetweenAllPosts = 3010,
    Hold100Coins = 3011,
    DestroyAllTinyTokyoBuildings = 3012,
    AquariumSoccerLostNoBalls = 3013,
    NoLossAdventureMode = 3014,
    PartyModeMatches = 3015,
    UnlockAllHats = 3016,
    UnlockAllCharacters = 3017,
    UnlockAllSkins = 3018,
}
