/*
 * A flag that plays its music particles while carried and stops them when dropped.
 */
using UnityEngine;

public class Saxophone : Flag {
    [SerializeField]
    private ParticleSystem _musicVFX;

    protected override void OnPickup(Player inPlayer) {
        base.OnPickup(inPlayer);
        _musicVFX.Play();
    }

    public override void OnDrop() {
        base.OnDrop();
        _musicVFX.Stop();
    }
}
