/// <summary>
/// Places where a quest can happen, with None as -1, grouped into numeric ranges by area: hub 0–34,
/// tutorials 40–70, jungle 110–160, sea 300–360, desert 505–525, Hollywood 705–730, and arena NPCs
/// 1000–1007. Inside a range the values mostly step by ten or five, for example SeaFork 300 to
/// SeaSideCove 360. The Hollywood western locations run one apart, 720, 721 and 722, and the eight
/// ArenaNPC entries are consecutive, 1000 to 1007.
/// </summary>
public enum QuestLocation
{
	None = -1,
	HubHatShop = 0,
	HubStatue = 10,
	HubGym = 0x19,
	HubJungleEntrance = 0x1F,
	HubSeaEntrance = 0x20,
	HubDesertEntrance = 0x21,
	HubHollywoodEntrance = 0x22,
	AdventureTutorial = 0x28,
	GymTutorialTargetGame = 0x32,
	GymTutorialPunchingBags = 0x33,
	HatShopTutorial = 0x3C,
	UnlockHallTutorial = 0x46,
	JungleVent = 0x6E,
	JungleArena = 0x78,
	JungleTreehouse = 0x82,
	JungleFork = 0x8C,
	JungleUnderBridge = 0x96,
	JunglePassage = 0xA0,
	SeaFork = 0x12C,
	SeaArena = 0x136,
	SeaDocks = 0x140,
	SeaShoreCove = 0x14A,
	SeaJungleEdgeShore = 0x154,
	SeaRockPlatform = 0x15E,
	SeaSideCove = 0x168,
	DesertRockWall = 0x1F9,
	DesertArchway = 0x1FE,
	DesertOverlook = 0x203,
	DesertJunkyard = 0x208,
	DesertRavine = 0x20D,
	HollywoodCastle = 0x2C1,
	HollywoodMoonLanding = 0x2C6,
	HollywoodTinyTokyo = 0x2CB,
	HollywoodWesternCenter = 0x2D0,
	HollywoodWesternStables = 0x2D1,
	HollywoodWesternTower = 0x2D2,
	HollywoodMusicVenue = 0x2D5,
	HollywoodParkingLot = 0x2DA,
	ArenaNPC = 0x3E8,
	ArenaNPC2 = 0x3E9,
	ArenaNPC3 = 0x3EA,
	ArenaNPC4 = 0x3EB,
	ArenaNPC5 = 0x3EC,
	ArenaNPC6 = 0x3ED,
	ArenaNPC7 = 0x3EE,
	ArenaNPC8 = 0x3EF
}
