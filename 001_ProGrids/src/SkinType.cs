/// <summary>
/// Character skins with None as -1, where each character takes a block of ten and its variants
/// follow the base. Scout starts at 0, Peck at 10, and so on up to Dirk at 130, but Hedgie's
/// entries start at 51. Integer division by ten gives the block, for example JawsTiger 31 / 10 = 3,
/// the same as Jaws 30. Omnibus has only two entries, 40 and 41.
/// </summary>
public enum SkinType
{
	None = -1,
	Scout = 0,
	ScoutBrown = 0x1,
	ScoutBlack = 0x2,
	ScoutPink = 0x3,
	Peck = 0xA,
	PeckBlue = 0xB,
	PeckPurple = 0xC,
	PeckDove = 0xD,
	Piotr = 0x14,
	PiotrAmerican = 0x15,
	PiotrHawk = 0x16,
	PiotrGhost = 0x17,
	Jaws = 0x1E,
	JawsTiger = 0x1F,
	JawsLeopard = 0x20,
	JawsDark = 0x21,
	Omnibus = 0x28,
	OmnibusMs = 0x29,
	Hedgie = 0x33,
	HedgieYellow = 0x34,
	HedgiePink = 0x35,
	HedgieFrosted = 0x36,
	Allie = 0x3C,
	AllieRed = 0x3D,
	AllieAlbino = 0x3E,
	AllieSand = 0x3F,
	Remmy = 0x46,
	RemmyRed = 0x47,
	RemmyBlack = 0x48,
	RemmyBlue = 0x49,
	Young = 0x50,
	YoungSunburst = 0x51,
	YoungMahogany = 0x52,
	YoungZebra = 0x53,
	BonBon = 0x5A,
	BonBonOrange = 0x5B,
	BonBonPurple = 0x5C,
	BonBonWhite = 0x5D,
	Spit = 0x64,
	SpitDark = 0x65,
	SpitRed = 0x66,
	SpitCow = 0x67,
	Flop = 0x6E,
	FlopSpotted = 0x6F,
	FlopPurple = 0x70,
	FlopOldTimey = 0x71,
	Sniff = 0x78,
	SniffGold = 0x79,
	SniffPatchwork = 0x7A,
	Dirk = 0x82,
	DirkRottweiler = 0x83,
	DirkDalmatian = 0x84,
	DirkDane = 0x85
}
