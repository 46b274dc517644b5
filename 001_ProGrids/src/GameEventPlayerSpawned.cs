/*
 * Event for a spawned player; GetPlayer returns null when the context is not a Player, and Create
 * hides the base factory.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class GameEventPlayerSpawned : GameEventBase {
    public Player GetPlayer() { return _context as Player; }

    public new static GameEventPlayerSpawned Create(Object inContext) {
        GameEventPlayerSpawned newEvent = new GameEventPlayerSpawned();
        newEvent._context = inContext;
        return newEvent;
    }
}
