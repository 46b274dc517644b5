/// <summary>
/// Physics states that an entity can be in: ground, air and movement states, reactions, death and
/// respawn, vehicles, and the trash-bot and critter behaviours.
/// </summary>
public enum PhysicsStateType
{
	None,
	Grounded,
	Air,
	Pound,
	Dash,
	HitReact,
	Dead,
	RigidBite,
	FireTouched,
	IceTouched,
	Respawn,
	Slide,
	Vehicle,
	Dummy,
	TrashBotEatGarbage,
	TrashBotExplode,
	CritterBall,
	CritterIdle,
	CritterWander,
	CritterWalkSpline,
	CritterGoToSpline
}
