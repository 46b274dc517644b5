using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Event raised at the start of a match, holding the game state type and a context object, both set
/// once by Create.
/// </summary>
public class GameEventMatchStarted : GameEventBase {
    protected GameStateType _gameType;

    public GameStateType GetGameType() { return _gameType; }

    public static GameEventMatchStarted Create(GameStateType inGameType, Object inContext) {
        GameEventMatchStarted newEvent = new GameEventMatchStarted();
        newEvent._gameType = inGameType;
        newEvent._context = inContext;
        return newEvent;
    }
}
