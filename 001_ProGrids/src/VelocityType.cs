/// <summary>
/// Velocity categories where Involuntary is 1, Controlled is 2, and All is 3, the bit union of
/// both.
/// </summary>
public enum VelocityType
{
	Involuntary = 1,
	Controlled,
	All = 3
}
