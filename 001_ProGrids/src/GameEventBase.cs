using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Base event holding a Unity object as context; subclasses set it through their own Create
/// factories.
/// </summary>
public class GameEventBase {
    protected Object _context;

    public static GameEventBase Create(Object inContext) {
        GameEventBase newEvent = new GameEventBase();
        newEvent._context = inContext;
        return newEvent;
    }
}
