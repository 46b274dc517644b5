/*
 * Reports each Player whose rigidbody enters the trigger, asking PlayerManager for that
 * rigidbody's owner once and caching the answer by rigidbody instance ID.
 */
using UnityEngine;

public class PlayerSensor : Sensor<Player>
{
    protected override void OnTriggerEnter(Collider collider)
    {
        Rigidbody rb = collider.attachedRigidbody;
        if(rb)
        {
            int rbId = rb.GetInstanceID();


            Player player = null;
            bool cached = _idToSensedMap.TryGetValue(rbId, out player);
            if(!cached)
            {
                player = PlayerManager.GetRigidbodyOwner(rb);

                // A null owner is cached too, so later enters skip the lookup.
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
