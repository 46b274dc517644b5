/// <summary>
/// Exposes the Player that an implementing part belongs to.
/// </summary>
public interface IPlayerPart
{
	Player GetPlayer();
}
