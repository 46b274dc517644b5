/*
 * Spawns a splash effect and a sound when a non-trigger collider enters or leaves this water
 * trigger, with a down splash on entry and an up splash on exit. Hits are keyed by the player's
 * physics component when one can be found, otherwise by the rigidbody. A short cooldown per key
 * stops one player's several body colliders from splashing again and again.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterSplash : EvreNix {

    private struct SplashTarget {
        public int hitID;
        public float hitTime;
        public SplashTarget( int inHitID, float inHitTime ) {
            hitID = inHitID;
            hitTime = inHitTime;
        }
    }

    [SerializeField] private float _hitCooldownTime = 0.5f;

    private bool         _hasWaterHover;
    private WaterHover   _waterHover;

    private List<SplashTarget> _splashTargets = new List<SplashTarget>();

    private void Awake() {
        _waterHover    = GetComponentInChildren<WaterHover>();
        _hasWaterHover = _waterHover;
    }

    private void OnSplash( Collider inCollider, bool upSplash ) {
        Rigidbody rigid = inCollider.attachedRigidbody;
        int       ID    = rigid.GetInstanceID();

        PlayerPhysics physics = rigid.GetComponent<PlayerPhysics>();
        if (!physics) {
            // Some sausage bodies collide with the water, but don't have the physics component
            PlayerBodyPiece bodyPiece = rigid.GetComponent<PlayerBodyPiece>();
            if (bodyPiece) {
                physics = bodyPiece.GetPlayer().GetPhysics();
            }
        }
        if (physics) {
            // Using the physics instance ID makes all body pieces of one player share one
            // cooldown.
            ID = physics.GetInstanceID();
        }

        if (!OnCooldown(ID)) {
            _splashTargets.Add( new SplashTarget( ID, Time.time ) );

            // Spawn splash
            Vector3    position  = inCollider.transform.position.SetY( transform.position.y + 0.02f );
            // Both kinds of splash use the down splash prefab's rotation.
            Quaternion rotation  = Tweakables.VFX.downSplash.transform.rotation;
            GameObject splashRef = upSplash ? Tweakables.VFX.upSplash : Tweakables.VFX.downSplash;
            // Splashes are parented to the WaterHover child when there is one, so they follow it;
            // otherwise they go under the object pool.
            Transform  parent    = _hasWaterHover ? _waterHover.transform : ObjectPool.instance.transform;

            Transform splash = splashRef.Spawn( parent ).transform;
            splash.position	= position;
            splash.rotation = rotation;

            GameSounds.PostEvent( GameSound.SFX_Misc_WaterSplash, inCollider.gameObject );
        }
    }

    // Returns true if a hit with this ID was registered recently
    private bool OnCooldown( int inHitID ) {
        bool result = false;

        for (int i = 0; i < _splashTargets.Count; i++) {
            // Expired entries are removed during the scan, and i is stepped back so the next entry
            // is not skipped. The scan stops at the first live match, so expired entries after it
            // stay until a later call. For example, with a 0.5 second cooldown, a hit at 1.0
            // blocks the same ID until after 1.5.
            if (Time.time - _splashTargets[i].hitTime > _hitCooldownTime) {
                _splashTargets.RemoveAt( i-- );
            }
            else if (_splashTargets[i].hitID == inHitID) {
                result = true;
                break;
            }
        }

        return result;
    }

    private void OnTriggerEnter( Collider collider ) {
        if (!collider.isTrigger) OnSplash( collider, false );
    }

    private void OnTriggerExit( Collider collider ) {
        if (!collider.isTrigger) OnSplash( collider, true  );
    }
}
