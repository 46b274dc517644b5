/*
 * Sumo mode payload whose stock count is fixed at 4, since the field isn't serialized.
 */
using UnityEngine;

public class SumoPayload : GameModePayload
{
    private int _stockCount = 4;

    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.Sumo;
    }

    public int stockCount { get { return _stockCount; } }
}
