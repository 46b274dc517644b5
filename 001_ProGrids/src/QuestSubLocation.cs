/// <summary>
/// Picks a spot within a quest location: left or right side, one of four players, or random.
/// </summary>
public enum QuestSubLocation
{
	Left,
	Right,
	Player1,
	Player2,
	Player3,
	Player4,
	Random
}
