using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Destroyed-actor event whose GetPlayer casts the context to Player; its Create hides the base one
/// so this subclass is built.
/// </summary>
public class GameEventPlayerDestroyed : GameEventActorDestroyed {
    public Player GetPlayer() { return _context as Player; }

    public new static GameEventPlayerDestroyed Create(Object inContext) {
        GameEventPlayerDestroyed newEvent = new GameEventPlayerDestroyed();
        newEvent._context = inContext;
        return newEvent;
    }
}
