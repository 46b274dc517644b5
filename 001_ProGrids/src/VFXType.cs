/// <summary>
/// Visual effect kinds that step by 25 from BombBurn at 25 to UpSplash at 375, with None as 0 and
/// BodyCollision as 1.
/// </summary>
public enum VFXType
{
	None,
	BodyCollision,
	BombBurn = 25,
	BombExplode = 50,
	CharacterSlam = 75,
	CoughPoof = 100,
	DashTrail = 125,
	EaglePunchExplosion = 150,
	FlamePowerup = 175,
	GenericExplosion = 200,
	HitReact = 225,
	Jump = 250,
	MusicNotes = 275,
	Pickup = 300,
	Stun = 325,
	DownSplash = 350,
	UpSplash = 375
}
