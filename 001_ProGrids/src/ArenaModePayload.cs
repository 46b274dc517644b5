/*
 * Base for payloads tied to an arena game state. On Awake, when a GameManager exists and an
 * arena-mode state is stacked, it clones that level's spawn payload as its own child; otherwise
 * arenaSpawnPayload stays null.
 */
using UnityEngine;

public abstract class ArenaModePayload : PayloadBase
{

    protected ArenaSpawnPayload _arenaSpawnPayload;
    public ArenaSpawnPayload arenaSpawnPayload { get { return _arenaSpawnPayload; } }

    protected virtual void Awake()
    {
        if(Singleton<GameManager>.DoesExist())
        {
            GameStateArenaMode stackedGSM = GameManager.GSM.GetStackedState<GameStateArenaMode>();

            if(stackedGSM)
            {
                _arenaSpawnPayload = Instantiate( GameManager.GSM.GetSpawnPayloadFromScene( stackedGSM.GetLevelToLoad() ));
                _arenaSpawnPayload.transform.SetParent( transform );
            }
        }
    }

    public abstract GameStateType GetAssociatedGameStateType();
}
