/// <summary>
/// Orders candidate locations as nearest first, furthest first or random.
/// </summary>
public enum LocationSortType
{
	Nearest,
	Furthest,
	Random
}
