/*
 * Arena payload that reports the arena mode-select game state.
 */
using UnityEngine;

public class ArenaModeSelectPayload : ArenaModePayload
{
    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.ArenaModeSelect;
    }
}
