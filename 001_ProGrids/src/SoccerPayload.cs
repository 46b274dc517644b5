/*
 * Game mode payload reporting the Soccer game state; no extra settings.
 */
using UnityEngine;

public class SoccerPayload : GameModePayload
{

    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.Soccer;
    }
}
