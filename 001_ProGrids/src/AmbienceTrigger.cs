/*
 * Starts a 2D ambience event when one of the lead player's rigidbodies enters this trigger, and
 * stops it when one leaves. The active-state checks keep the event from being started twice or
 * stopped while silent.
 */
using UnityEngine;

public class AmbienceTrigger : EvreNix
{
    [SerializeField] GameSound _sound = GameSound.NONE;

    private void OnTriggerEnter(Collider collider)
    {
        if (PlayerManager.GetLeadPlayer().GetPhysics().ContainsRB(collider.attachedRigidbody))
        {
            if (!GameSounds.IsEventActive(_sound))
            {
                GameSounds.PostEvent2D(_sound);
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (PlayerManager.GetLeadPlayer().GetPhysics().ContainsRB(collider.attachedRigidbody))
        {
            if (GameSounds.IsEventActive(_sound))
            {
                GameSounds.PostEvent2D(_sound, Fabric.EventAction.StopSound);
            }
        }
    }
}
