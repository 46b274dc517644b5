/// <summary>
/// Interactive toy kinds in a level, with None as 0.
/// </summary>
public enum ToyType
{
	None,
	Swingset,
	AirVent,
	Tetherball,
	Bongos,
	Tumbleseed,
	Gong,
	RicketyBridge,
	ManCannon
}
