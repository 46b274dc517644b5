using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Used for selecting a game object in Event System
/// </summary>
public class EventSystemActivator : EvreNix
{
    private EventSystem _eventSystem;

    private void Awake()
    {
        _eventSystem = GetComponent<EventSystem>();
        // Made the current event system on Awake, before other scripts' Start looks it up.
        _eventSystem.UpdateModules();
        EventSystem.current = _eventSystem;
    }
}
