using UnityEngine;

public class GameStatePaintBall : GameStateGameMode
{
    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.PaintBall;
    }

    /// <summary>
    /// Gives each spawned sausage one SausagePaint component; the check prevents adding a second on
    /// respawn.
    /// </summary>
    protected override void OnPlayerSpawned(GameEventPlayerSpawned inEvent)
    {
        base.OnPlayerSpawned(inEvent);

        // Set paint states here. When extra players join in, will need to support that as well.
        if (!inEvent.GetPlayer().GetPhysics().GetSausage().GetComponent<SausagePaint>())
        {
            inEvent.GetPlayer().GetPhysics().GetSausage().AddComponent<SausagePaint>();
        }
    }

    protected override ArenaModePayload SpawnArenaModePayload()
    {
        return Instantiate(GetArenaModePayloadPrefab() as PaintPayload) as PaintPayload;
    }
}
