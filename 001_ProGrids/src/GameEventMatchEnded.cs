using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Event raised at the end of a match, holding the game state type and a context object, both set
/// once by Create.
/// </summary>
public class GameEventMatchEnded : GameEventBase {
    protected GameStateType _gameType;

    public GameStateType GetGameType() { return _gameType; }

    public static GameEventMatchEnded Create(GameStateType inGameType, Object inContext) {
        GameEventMatchEnded newEvent = new GameEventMatchEnded();
        newEvent._gameType = inGameType;
        newEvent._context = inContext;
        return newEvent;
    }
}
