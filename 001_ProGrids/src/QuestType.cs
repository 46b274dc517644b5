/// <summary>
/// Story quest identifiers with fixed numbers: None is 0, MiseryLovesCompany is 2, PiotrsSecret to
/// BuriedTreasure run 5–10, ChallengeChaser to MixtapeMixup run 12–26, and SchemeTeam to FuryWorry
/// run 28–31, which leaves 1, 3, 4, 11 and 27 unused.
/// </summary>
public enum QuestType
{
	None,
	Story_MiseryLovesCompany = 2,
	Story_PiotrsSecret = 5,
	Story_OutfitOutrun,
	Story_SpitsPoem,
	Story_TheLastHotdog,
	Story_CastAway,
	Story_BuriedTreasure,
	Story_ChallengeChaser = 12,
	Story_ExpertAdvice,
	Story_BashfulBirthday,
	Story_HideAndScout,
	Story_SneakSuit,
	Story_BadWrap,
	Story_PeculiarPackage,
	Story_RapRevisionist,
	Story_RaceHorse,
	Story_FashionBashin,
	Story_GottaSlowDown,
	Story_SadShopper,
	Story_ArtIsSuffering,
	Story_ProblematicPoem,
	Story_MixtapeMixup,
	Story_SchemeTeam = 28,
	Story_LostAndFound,
	Story_MakeoverTakeover,
	Story_FuryWorry
}
