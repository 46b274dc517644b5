/*
 * Bobs the object up and down around its starting position in a sine wave with amplitude _height,
 * with its rate scaled by _speed.
 */
using UnityEngine;

public class WaterHover : EvreNix {
    [SerializeField]
    private float _height = 0.08f;
    [SerializeField]
    private float _speed = 1f;
    
    private Vector3 _initPos = Vector3.zero;
    
    private void Awake() {
        _initPos = transform.position;
    }
    
    private void FixedUpdate() {
        transform.position = _initPos + (Vector3.up * _height * Mathf.Sin(Time.time * WadeUtils.TAU * _speed));
    }
}
