/*
 * Event for a destroyed actor; GetActor returns null when the stored context is not an Actor.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class GameEventActorDestroyed : GameEventBase {
    public Actor GetActor() { return _context as Actor; }

    public static GameEventActorDestroyed Create(Object inContext) {
        GameEventActorDestroyed newEvent = new GameEventActorDestroyed();
        newEvent._context = inContext;
        return newEvent;
    }
}
