/// <summary>
/// Prop kinds, which are either none or a left or right foot cast.
/// </summary>
public enum PropType
{
	None,
	LeftFootCast,
	RightFootCast
}
