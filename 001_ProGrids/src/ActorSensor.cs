/*
 * Reports each Actor whose rigidbody enters the trigger, looking the Actor up under that rigidbody
 * once and caching the result by rigidbody instance ID.
 */
using UnityEngine;

public class ActorSensor : Sensor<Actor>
{
    protected override void OnTriggerEnter(Collider collider)
    {
        Rigidbody rb = collider.attachedRigidbody;
        if(rb)
        {
            int rbId = rb.GetInstanceID();


            Actor actor = null;
            bool cached = _idToSensedMap.TryGetValue(rbId, out actor);
            if(!cached)
            {
                actor = rb.GetComponentInChildren<Actor>();

                _idToSensedMap.Add(rbId, actor);
            }

            // A cached null Actor is skipped, and an Actor already sensed is not reported again.
            bool shouldCallback = actor && _sensedTs.Contains(actor) == false;
            if(shouldCallback)
            {
                _sensedTs.Add(actor);
                SensedCallback(actor);
            }
        }
    }
}
