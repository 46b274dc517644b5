/// <summary>
/// Carries the bubble that the respawn state hovers in and pops when it exits.
/// </summary>
public class PlayerRespawnStateParams : PhysicsStateParams
{
    public RespawnBubble respawnBubble;

    public PlayerRespawnStateParams( RespawnBubble inRespawnBubble )
        : base()
    {
        respawnBubble = inRespawnBubble;
    }
}
