/*
 * Reports each PlayerPhysics whose rigidbody enters the trigger, once while it stays sensed,
 * finding the component under that rigidbody once and caching it by instance ID.
 */
using UnityEngine;

public class PlayerPhysicsSensor : Sensor<PlayerPhysics>
{
    protected override void OnTriggerEnter(Collider collider)
    {
        Rigidbody rb = collider.attachedRigidbody;
        if(rb)
        {
            int rbId = rb.GetInstanceID();


            PlayerPhysics player = null;
            bool cached = _idToSensedMap.TryGetValue(rbId, out player);
            if(!cached)
            {
                player = rb.GetComponentInChildren<PlayerPhysics>();

                // A null result is cached as well, so later enters skip the child search.
                _idToSensedMap.Add(rbId, player);
            }

            bool shouldCallback = player && _sensedTs.Contains(player) == false;
            if(shouldCallback)
            {
                _sensedTs.Add(player);
                SensedCallback(player);
            }
        }
    }
}
