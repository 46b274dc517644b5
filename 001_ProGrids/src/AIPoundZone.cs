/*
 * When a non-human player's rigidbody enters this trigger, its AI input is told to perform a
 * ground pound.
 */
using UnityEngine;

public class AIPoundZone : EvreNix
{
    public AIPoundZone()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        Player player = PlayerManager.GetRigidbodyOwner(other.attachedRigidbody);

        if (player && !player.GetInfo().IsHuman())
        {
            PlayerAIInput aiInput = (player.GetInput() as PlayerAIInput);
            aiInput.Pound();
        }
    }


}
