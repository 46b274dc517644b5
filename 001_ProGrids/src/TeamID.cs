/// <summary>
/// Team colours, eight teams numbered 0–7 from Red to Teal, with None last as 8.
/// </summary>
public enum TeamID
{
	Red,
	Blue,
	Yellow,
	Green,
	Orange,
	Purple,
	Pink,
	Teal,
	None
}
