/*
 * Reports rigidbodies entering and leaving the trigger directly, with no component lookup or ID
 * cache. A body is sensed on its first enter and unsensed on the first exit by any of its
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class RigidbodySensor : Sensor<Rigidbody>
{
    protected override void OnTriggerEnter(Collider collider)
    {
        Rigidbody rb = collider.attachedRigidbody;
        if(rb && !_sensedTs.Contains(rb))
        {
            _sensedTs.Add(rb);
            SensedCallback(rb);
        }
    }

    protected override void OnTriggerExit(Collider collider)
    {
        Rigidbody rb = collider.attachedRigidbody;
        if(rb && _sensedTs.Contains(rb))
        {
            _sensedTs.Remove(rb);
            UnsensedCallback(rb);
        }
    }
}
