/*
 * Runs a Coinz match on the shared game-mode flow. After the base entry routine, it adds a cash
 * cloud under the arena payload. It also gives every spawned player a CoinCollector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameStateCoinz : GameStateGameMode
{
    public override GameStateType GetAssociatedGameStateType() { return GameStateType.Coinz; }

    public override IEnumerator OnEnterStateRoutine()
    {
        yield return StartCoroutine(base.OnEnterStateRoutine());

        var cashCloud = Instantiate(Tweakables.GameModes.cashCloudPrefab);
        // Parenting under the payload ties the cloud's transform to the arena payload.
        cashCloud.transform.SetParent(GetArenaModePayload().transform);
    }

    protected override void OnPlayerSpawned(GameEventPlayerSpawned inEvent) 
    {
        // A collector is added only when missing, so a player that spawns again never gets a
        // second one.
        if (!inEvent.GetPlayer().GetCoinCollector())
            inEvent.GetPlayer().GetPhysics().AddComponent<CoinCollector>();
    }

    protected override ArenaModePayload SpawnArenaModePayload()
    {
        return Instantiate(GetArenaModePayloadPrefab() as CoinzPayload);
    }
}
