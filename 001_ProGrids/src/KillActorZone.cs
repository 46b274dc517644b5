/*
 * Kills actors whose rigidbody enters the trigger, unless their type is listed in _ignoreTypes.
 * Players are matched by rigidbody ownership, take fall-off-map damage first, and are ignored when
 * "Player" is listed. Other actors are matched by their runtime type name.
 */
using LinqTools;
using UnityEngine;

public class KillActorZone : MonoBehaviour
{
    [SerializeField]
    private string[] _ignoreTypes;

    [SerializeField]
    private bool _useKillVFX = true;

    private void OnTriggerEnter(Collider collider)
    {
        Rigidbody attachedRigidbody = collider.attachedRigidbody;
        if (!attachedRigidbody)
        {
            return;
        }
        Player rigidbodyOwner = PlayerManager.GetRigidbodyOwner(attachedRigidbody);
        // ReferenceEquals skips Unity's overloaded null check, so only a true null owner falls
        // through to the actor branch.
        if (!ReferenceEquals(rigidbodyOwner, null))
        {
            if (_ignoreTypes.Length == 0 || !_ignoreTypes.Contains("Player"))
            {
                rigidbodyOwner.GetPhysics().DealDamage(Tweakables.Player.fallOffMapDamage);
                rigidbodyOwner.Kill(rigidbodyOwner.GetAllowKillVFX() && _useKillVFX);
            }
            // Player rigidbodies never reach the actor branch, even when players are ignored.
            return;
        }
        Actor component = attachedRigidbody.GetComponent<Actor>();
        // GetType().ToString() yields the namespace-qualified name, so entries must match that
        // name exactly.
        if ((bool)component && (_ignoreTypes.Length == 0 || !_ignoreTypes.Contains(component.GetType().ToString())))
        {
            component.Kill(component.GetAllowKillVFX() && _useKillVFX);
        }
    }
}
