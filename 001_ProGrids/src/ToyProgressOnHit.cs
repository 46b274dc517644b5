/*
 * Records play with a toy in saved progress the first time a human player's rigidbody collides
 * with it, then removes itself.
 */
using UnityEngine;

public class ToyProgressOnHit : EvreNix {
    private void Awake() {
        // Without a toy type there is nothing to record, so the component removes itself.
        if (_toyType == ToyType.None)
            Destroy(this);
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.rigidbody)
            OnHit(collision.rigidbody);
    }

    private void OnHit(Rigidbody rb) {
        Player player = PlayerManager.GetRigidbodyOwner(rb);
        if(player && player.GetInfo().IsHuman()) {
            AdventureManager.Progress.Set("PlayToday" + _toyType.ToString(), true);
            AdventureManager.Progress.SetRelative("PlayCount" + _toyType.ToString(), 1);
            Destroy(this);
        }
    }

    [SerializeField] private ToyType _toyType;
}
