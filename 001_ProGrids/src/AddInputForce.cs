/*
 * Each physics step, pushes the rigidbody from the active input device: the left stick gives force
 * on X and Z, and holding the first action button adds upward force.
 */
using InControl;
using UnityEngine;

[RequireComponent( typeof( Rigidbody ) )]
public class AddInputForce : EvreNix {

    [SerializeField] private Vector2 _inputForce = new Vector2( 50, 50 );

	private void FixedUpdate () {

        if (InputManager.ActiveDevice) {
            var stickVector = InputManager.ActiveDevice.LeftStick.Vector;
            var isJumping = InputManager.ActiveDevice.Action1.IsPressed;

            // The y part of _inputForce scales both the jump force and the stick's forward axis,
            // so changing it changes both.
            rigidbody.AddForce( new Vector3( _inputForce.x * stickVector.x, 
                                             isJumping ? _inputForce.y : 0, 
                                             _inputForce.y * stickVector.y ) );
        }
	}
}
