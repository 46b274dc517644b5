/*
 * Type-keyed event bus on a singleton. Listeners for each event type are combined into one
 * multicast Action<T>, and Dispatch invokes that delegate. Every call returns quietly when the
 * singleton does not exist.
 */
using System;
using System.Collections.Generic;

public class GameEvents : Singleton<GameEvents> {
    /// <summary>
    /// Values are Action&lt;T&gt; stored as object and cast back with the same T that produced the
    /// key.
    /// </summary>
    private Dictionary<int, object> _eventTypeToActionMap = new Dictionary<int, object>();

    public static void AddListener<T>(Action<T> inAction) where T : GameEventBase {
        if (!Singleton<GameEvents>.DoesExist()) {
            return;
        }

        int hash = typeof(T).GetHashCode();

        // create list if needed
        if (!instance._eventTypeToActionMap.ContainsKey(hash)) {
            // Seeded with a no-op, so the stored delegate never becomes null even after every real
            // listener is removed, and Dispatch can invoke it without a check.
            instance._eventTypeToActionMap.Add(hash, new Action<T>(inEvent => { }));
        }

        Action<T> eventList = (Action<T>)instance._eventTypeToActionMap[hash];
        // Delegates are immutable: += builds a new one, which is why the result is written back to
        // the map.
        eventList += inAction;

        // dumb dictionary
        instance._eventTypeToActionMap[hash] = eventList;
    }

    public static void RemoveListener<T>(Action<T> inAction) where T : GameEventBase {
        if (!Singleton<GameEvents>.DoesExist()) {
            return;
        }

        int hash = typeof(T).GetHashCode();

        if (instance._eventTypeToActionMap.ContainsKey(hash)) {
            Action<T> eventList = (Action<T>)instance._eventTypeToActionMap[hash];
            eventList -= inAction;

            // dumb dictionary
            instance._eventTypeToActionMap[hash] = eventList;
        }
    }

    /// <summary>
    /// Only listeners registered for exactly T run.
    /// </summary>
    public static void Dispatch<T>(T inEvent) where T : GameEventBase {
        if (!Singleton<GameEvents>.DoesExist()) {
            return;
        }

        // The key comes from the compile-time T, not from inEvent.GetType(), so
        // Dispatch<GameEventActorKilled>(playerKilledEvent) runs the actor-killed listeners.
        int hash = typeof(T).GetHashCode();
        if (instance._eventTypeToActionMap.ContainsKey(hash)) {
            Action<T> eventList = (Action<T>)instance._eventTypeToActionMap[hash];
            eventList.Invoke((T)inEvent);
        }
    }
}
