/*
 * Sets its rigidbody's velocity to _velocity scaled by the frame time every physics step.
 */
using UnityEngine;

public class SimpleMove : EvreNix
{
    [SerializeField]
    private Vector3 _velocity = Vector3.zero;

    private void FixedUpdate()
    {
        rigidbody.velocity = _velocity * Time.deltaTime;
    }
}
