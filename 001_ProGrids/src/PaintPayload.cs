/*
 * Game mode payload reporting the PaintBall game state; no extra settings.
 */
using UnityEngine;

public class PaintPayload : GameModePayload
{
    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.PaintBall;
    }
}
