/*
 * Reports each ActorPhysics whose rigidbody enters the trigger, once while it stays sensed,
 * finding the component under that rigidbody once and caching it by rigidbody instance ID.
 */
using UnityEngine;

public class ActorPhysicsSensor : Sensor<ActorPhysics>
{
    protected override void OnTriggerEnter(Collider collider)
    {
        Rigidbody rb = collider.attachedRigidbody;
        if(rb)
        {
            int rbId = rb.GetInstanceID();


            ActorPhysics actorPhysics = null;
            bool cached = _idToSensedMap.TryGetValue(rbId, out actorPhysics);
            if(!cached)
            {
                actorPhysics = rb.GetComponentInChildren<ActorPhysics>();

                // A null result is cached too, so a rigidbody without ActorPhysics is not searched
                // again.
                _idToSensedMap.Add(rbId, actorPhysics);
            }

            bool shouldCallback = actorPhysics && _sensedTs.Contains(actorPhysics) == false;
            if(shouldCallback)
            {
                _sensedTs.Add(actorPhysics);
                SensedCallback(actorPhysics);
            }
        }
    }
}
