/*
 * Tracks InteractTrigger components overlapping this trigger, keyed by the attached rigidbody when
 * there is one and otherwise by the collider. Enter reports sensed only for a trigger not yet
 * contained and subscribes to its disable event. Exit removes one entry and reports unsensed once
 * the trigger is no longer contained, then unsubscribes.
 */
using UnityEngine;

public class InteractTriggerSensor : Sensor<InteractTrigger>
{
    protected override void OnTriggerEnter(Collider collider)
    {
        // All colliders under one rigidbody resolve to the same ID, so they share one cached
        // lookup.
        int id = collider.GetInstanceID();
        if(collider.attachedRigidbody)
        {
            id = collider.attachedRigidbody.GetInstanceID();
        }

        InteractTrigger interactTrigger = null;
        bool cached = _idToSensedMap.TryGetValue(id, out interactTrigger);
        if(!cached)
        {
            if(collider.attachedRigidbody)
            {
                // GetComponent checks only the rigidbody's own GameObject, not its children.
                interactTrigger = collider.attachedRigidbody.GetComponent<InteractTrigger>();
            }
            else
            {
                interactTrigger = collider.GetComponent<InteractTrigger>();
            }


            _idToSensedMap.Add(id, interactTrigger);
        }

        if(interactTrigger)
        {
            bool shouldCallback = _sensedTs.Contains(interactTrigger) == false;
            if(shouldCallback)
            {
                interactTrigger.DisableCallback += OnInteractDisabled;
                SensedCallback(interactTrigger);
            }

            // Added on every enter, even when already contained, while exit removes only one entry
            // before checking whether any remain.
            _sensedTs.Add(interactTrigger);
        }
    }

    protected override void OnTriggerExit(Collider collider)
    {
        int id = collider.GetInstanceID();
        if(collider.attachedRigidbody)
        {
            id = collider.attachedRigidbody.GetInstanceID();
        }

        InteractTrigger interactTrigger = null;
        _idToSensedMap.TryGetValue(id, out interactTrigger);

        if(interactTrigger != null)
        {
            _sensedTs.Remove(interactTrigger);

            bool shouldCallback = _sensedTs.Contains(interactTrigger) == false;
            if(shouldCallback)
            {
                interactTrigger.DisableCallback -= OnInteractDisabled;
                UnsensedCallback(interactTrigger);
            }
        }
    }

    /// <summary>
    /// A disabled trigger sends no exit event, so all its entries are cleared and unsensed reported here.
    /// </summary>
    private void OnInteractDisabled(InteractTrigger interactTrigger)
    {
        while(_sensedTs.Remove(interactTrigger)) { }

        interactTrigger.DisableCallback -= OnInteractDisabled;
        UnsensedCallback(interactTrigger);
    }
}
