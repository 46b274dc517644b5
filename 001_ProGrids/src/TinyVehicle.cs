/*
 * Links a vehicle to its DynamicOnHit: on enable the body is made kinematic, and the first hit
 * plays the configured sound, if any, then unsubscribes until the next enable.
 */
using UnityEngine;

public class TinyVehicle : EvreNix {
    [SerializeField]
    private DynamicOnHit _dynamicOnHit;
    
    [SerializeField]
    private GameSound _gameSound = GameSound.NONE;
    
    public DynamicOnHit GetDynamicOnHit() {
        return _dynamicOnHit;
    }
    
    private void OnEnable() {
        if(_dynamicOnHit) {
            _dynamicOnHit.HitCallback += OnHit;
        }
        rigidbody.isKinematic = true;
    }
    
    private void OnDisable() {
        if(_dynamicOnHit) {
            _dynamicOnHit.HitCallback -= OnHit;
        }
    }
    
    private void OnHit(Hittable hittable, Vector3 hitVec) {
        _dynamicOnHit.HitCallback -= OnHit;
        if(_gameSound != GameSound.NONE) {
            GameSounds.PostEvent(_gameSound, gameObject);
        }
    }
}
