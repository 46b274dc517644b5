/*
 * Breakable target. When the active target is touched by a rigidbody carrying a Ball, Hit notifies
 * listeners, plays the break sound, hides the target and kills the ball.
 */
using UnityEngine;

public class BallTarget : EvreNix
{
    /// <summary>
    /// Starts as an empty delegate, so invoking it with no subscribers does not throw.
    /// </summary>
    public System.Action<Ball> BreakTargetCallback = delegate { };

    //*******************************************************************************
    // GENERAL
    //*******************************************************************************

    protected virtual void Hit( Ball ball )
    {
        BreakTargetCallback( ball );
        GameSounds.PostEvent( GameSound.SFX_Misc_TargetBreak, gameObject );
        // Once deactivated, later collisions fail the activeSelf check, so a target counts only
        // once until it is reactivated.
        gameObject.SetActive( false );
        ball.Kill( true );
    }

    //*******************************************************************************
    // COLLISIONS
    //*******************************************************************************

    private void OnCollisionEnter( Collision collision )
    {
        Rigidbody rb = collision.rigidbody;
        if ( gameObject.activeSelf && rb )
        {
            Ball ball = rb.GetComponent<Ball>();
            if ( ball )
            {
                Hit( ball );
            }
        }
    }
}
