using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Killed-actor event whose GetPlayer casts the context to Player; its Create hides the base
/// factory.
/// </summary>
public class GameEventPlayerKilled : GameEventActorKilled {
    public Player GetPlayer() { return _context as Player; }

    public new static GameEventPlayerKilled Create(Object inContext) {
        GameEventPlayerKilled newEvent = new GameEventPlayerKilled();
        newEvent._context = inContext;
        return newEvent;
    }
}
