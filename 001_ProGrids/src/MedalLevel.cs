/// <summary>
/// Medal tiers from Gold as 0 down to Bronze as 2.
/// </summary>
public enum MedalLevel
{
	Gold,
	Silver,
	Bronze
}
