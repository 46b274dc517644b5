using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Event for a killed actor; GetActor returns null when the context is not an Actor.
/// </summary>
public class GameEventActorKilled : GameEventBase {
    public Actor GetActor() { return _context as Actor; }

    public static GameEventActorKilled Create(Object inContext) {
        GameEventActorKilled newEvent = new GameEventActorKilled();
        newEvent._context = inContext;
        return newEvent;
    }
}
