/*
 * Respawn physics state. Gravity is off and a move-speed lens request is added while the body
 * hovers above the ground, bobbing on a sine wave. Enter takes the RespawnBubble from
 * PlayerRespawnStateParams, and Exit pops the bubble, undoes the lens request and gravity change,
 * and calls FinishSpawn.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerRespawnState : PlayerPhysicsState
{
    [SerializeField] private float _groundOffset = 3;
    [SerializeField] private float _hoverSpeed   = 3;
    [SerializeField] private float _hoverOffset  = 2;
    [SerializeField] private float _maxHoverSpeed = 8;

    private RespawnBubble _respawnBubble;
    private LensHandle<float> _hoverSpeedMod;
    private RaycastHit[] _groundHits = new RaycastHit[1];
    private float _groundOffsetHeight;

    public RespawnBubble GetBubble()
    {
        return _respawnBubble;
    }

    public override void Initialize( EntityPhysics inPhysics )
    {
        base.Initialize( inPhysics );
        // The handle is built once, with this state as its context, so Exit can remove it with
        // RemoveRequestsWithContext.
        _hoverSpeedMod = new LensHandle<float>( this, Tweakables.Player.respawnHoverSpeedMod );
    }

    public override void Enter( PhysicsStateParams inParams )
    {
        base.Enter( inParams );
        PlayerRespawnStateParams stateParams = inParams as PlayerRespawnStateParams;
        // Without these params, the bubble field keeps its current value, which Tick and Exit then
        // use.
        if (stateParams)
        {
            _respawnBubble = stateParams.respawnBubble;
        }

        GetPhysics().moveSpeedModLens.AddRequest( _hoverSpeedMod );
        GetPhysics().SetUseGravity( false );
        GetPhysics().ZeroVelocity( VelocityType.All );             // Always zero all velocity when entering the state so the user doesn't yeet
    }

    public override void Tick()
    {
        // Jump and dash input are ignored while the bubble's scale-up routine is still running.
        if (!(_respawnBubble.GetScaleUpRoutine() != null))
        {
            if (GetInput().HasBottomControl())
            {
                if (GetInput().AnyJumpPressed() && GetPhysics().CanJump())
                {
                    GetPhysics().DoJump(Tweakables.Player.jumpForce);
                }

                CheckDashInput();
            }
        }
    }

    public override void FixedTick()
    {
        if (GetInput().HasBottomControl())
        {
            GetPhysics().HandleMovement( GetInput().GetLeftStick( true ), -1 );
        }
        else
        {
            GetPhysics().HandleMovement( Vector2.zero );
        }

        if (GetInput().HasTopControl() )
        {
            GetPhysics().GetSausage().Move( GetInput().GetRightStick( true ) * 0.1f, Vector2.up, 1 );
        }

        // Without a ground hit, _groundOffsetHeight keeps its last value, which is 0 before any
        // hit.
        int hitCount = Physics.RaycastNonAlloc( transform.position, Vector3.down, _groundHits, float.PositiveInfinity, Tweakables.Common.commonGroundLayer );
        if (hitCount > 0)
        {
            _groundOffsetHeight = _groundHits[0].point.y + _groundOffset;
        }
        Vector3 vel = GetPhysics().rigidbody.velocity;
        // With ground at y 0 and the default settings, the target moves between heights 1 and 5,
        // once every 2π/3, about 2.09 seconds.
        float   hoverTargetHeight        = _groundOffsetHeight + (Mathf.Sin( Time.time * _hoverSpeed ) * _hoverOffset);
        // For example, a 0.5 gap at a fixedDeltaTime of 0.02 asks for 25 units per second, which
        // is clamped to the maximum of 8.
        float   hoverTargetHeightDelta   = hoverTargetHeight - transform.position.y;
        // Moves toward the bobbing target while capping the vertical speed at _maxHoverSpeed
        // so there are no sudden snaps.
        vel.y = Mathf.Sign( hoverTargetHeightDelta ) * Mathf.Clamp( Mathf.Abs( hoverTargetHeightDelta ) / Time.fixedDeltaTime, 0, _maxHoverSpeed );
        GetPhysics().rigidbody.velocity = vel;
        base.FixedTick();
    }

    public override void Exit()
    {
        Tweakables.VFX.bubblePop.Spawn<ParticleSystem>( ObjectPool.instance.transform, transform.position );
        GameSounds.PostEvent( GameSound.SFX_Misc_BubblePop, gameObject );
        GetPhysics().moveSpeedModLens.RemoveRequestsWithContext( this );
        GetPhysics().SetUseGravity( true );
        // FinishSpawn runs before the field is cleared, so the bubble must still be set on Exit.
        _respawnBubble.FinishSpawn();
        _respawnBubble = null;
    }

}
