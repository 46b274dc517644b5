/*
 * When a non-human player's rigidbody enters this trigger, its AI input is told to jump forward
 * along the zone's forward direction.
 */
using UnityEngine;

public class AIJumpZone : EvreNix
{
    public AIJumpZone()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        Player player = PlayerManager.GetRigidbodyOwner(other.attachedRigidbody);

        if (player && !player.GetInfo().IsHuman())
        {
            PlayerAIInput aiInput = (player.GetInput() as PlayerAIInput);
            aiInput.JumpForward(transform.forward);
        }
    }


}
