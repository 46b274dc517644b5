using UnityEngine;

/// <summary>
/// A piece of the gym tutorial: Scout's spot sets its progress key when a human player walks in, a target or a
/// punching bag adds one to its key for each hit by a human player, and the stomp button sets its key from its
/// press event.
/// </summary>
public class GymProgressOnHit : EvreNix {
    private void OnTriggerEnter(Collider other) {
        if (IsHuman(other.attachedRigidbody))
            SetProgress();
    }

    private void OnCollisionEnter(Collision collision) {
        if (IsHuman(collision.rigidbody))
            AdventureManager.Progress.SetRelative(_progressKey, 1);
    }

    public void SetProgress() {
        AdventureManager.Progress.Set(_progressKey, true);
    }

    private bool IsHuman(Rigidbody rb) {
        Player player = rb ? PlayerManager.GetRigidbodyOwner(rb) : null;
        return player && player.GetInfo().IsHuman();
    }

    [SerializeField] private string _progressKey;
}
