/*
 * Manages game states and holds per-arena data assets. On Awake it creates a parent object for
 * game modes. It then builds one state instance for each GameStateType except NONE by reflection,
 * maps each by the enum's integer value, and flags itself initialized afterwards. The lookup
 * methods scan the inspector-set arena list linearly and return null when nothing matches.
 */
using LinqTools;
using UnityEngine;

public class SSCStateManager : GameStateManager<SSCGameState>
{
    [SerializeField] private ArenaPayloadData[] _arenaPayloadData = default;

    [System.Serializable]
    private class ArenaPayloadData
    {
        public GameScenes scene = GameScenes.AQUARIUM;
        public ArenaSpawnPayload spawnPayload = default;
        public ArenaModePayload[] modePayloads = default;
    }

    private bool _initialized;

    /// <summary>
    /// May return null.
    /// </summary>
    public ArenaSpawnPayload GetSpawnPayloadFromScene(GameScenes scene)
    {
        // Returns the spawn payload of the first entry for the scene; later entries with the same
        // scene are ignored.
        for (int i = 0; i < _arenaPayloadData.Length; i++)
        {
            if (scene == _arenaPayloadData[i].scene)
            {
                return _arenaPayloadData[i].spawnPayload;
            }
        }
        return null;
    }

    /// <summary>
    /// May return null.
    /// </summary>
    public ArenaModePayload GetPayloadFromModeAndScene(GameStateType gameStateType, GameScenes scene, bool bigTeam = false)
    {
        // Unlike the spawn lookup, keeps scanning later entries with the same scene when an
        // earlier one has no match.
        for (int i = 0; i < _arenaPayloadData.Length; i++)
        {
            if (_arenaPayloadData[i].scene == scene)
            {
                for (int j = 0; j < _arenaPayloadData[i].modePayloads.Length; j++)
                {
                    ArenaModePayload payload = _arenaPayloadData[i].modePayloads[j];
                    if (payload.GetAssociatedGameStateType() == gameStateType)
                    {
                        GameModePayload gamePayload = payload as GameModePayload;
                        // Game mode payloads must also match bigTeam against IsBigMatch; any other
                        // payload type matches on game state type alone.
                        if (gamePayload)
                        {
                            if ((bigTeam && gamePayload.IsBigMatch()) || (!bigTeam && !gamePayload.IsBigMatch()))
                            {
                                return payload;
                            }
                        }
                        else
                        {
                            return payload;
                        }
                    }
                }
            }
        }
        return null;
    }

    public GameStateType GetCurrentModeType()
    {
        // The first active state decides the result; NONE when nothing is active.
        return _activeGameStates.Count > 0 ? _activeGameStates.First().GetAssociatedGameStateType() : GameStateType.NONE;
    }

    public bool IsInitialized()
    {
        return _initialized;
    }

    protected override void Awake()
    {
        // Real time spent creating the states is measured from here and logged below.
        var time = Time.realtimeSinceStartup;

        _gameModeParent = new GameObject("GameModes").transform;
        _gameModeParent.SetParent(transform);

        InitializeGameStateTypes();
        Debug.Log($"Initialize States And Payloads Time: {Time.realtimeSinceStartup - time}");

        // Set last, so IsInitialized turns true only after every state has been created.
        _initialized = true;
    }

    protected override void InitializeGameStateTypes()
    {
        GameStateType[] allGameStateTypes = ((GameStateType[])(System.Enum.GetValues(typeof(GameStateType)))).Where(st => st != GameStateType.NONE).ToArray();
        for (int i = 0; i < allGameStateTypes.Length; ++i)
        {
            // The type name is GameState followed by the enum name, so Sumo gives GameStateSumo.
            // Type.GetType with a bare name searches only the calling assembly and the core
            // library.
            System.Type stateType = System.Type.GetType(nameof(GameState) + allGameStateTypes[i]);
            // SpawnGameModeGO is generic, so it is closed over the found type and invoked by
            // reflection; GetMethod given only a name finds public methods.
            SSCGameState gameState = (SSCGameState)GetType().GetMethod(nameof(SpawnGameModeGO)).MakeGenericMethod(stateType).Invoke(this, null);
            _stateTypeToStateMap.Add((int)allGameStateTypes[i], gameState);
        }
    }
}
