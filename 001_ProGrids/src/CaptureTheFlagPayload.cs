/*
 * Game mode payload reporting the capture-the-flag game state; nothing else.
 */
using UnityEngine;

public class CaptureTheFlagPayload : GameModePayload
{

    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.CaptureTheFlag;
    }

}
