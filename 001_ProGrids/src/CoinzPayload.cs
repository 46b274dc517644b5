/*
 * Game mode payload reporting the Coinz game state; adds nothing else.
 */
using UnityEngine;

public class CoinzPayload : GameModePayload
{
    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.Coinz;
    }
}
