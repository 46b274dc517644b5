/// <summary>
/// How long the player stays stunned after a hit.
/// </summary>
public class PlayerHitReactStateParams : PhysicsStateParams
{
	public float hitReactTime;

	public PlayerHitReactStateParams(float inHitReactTime)
		: base()
	{
		hitReactTime = inHitReactTime;
	}
}
