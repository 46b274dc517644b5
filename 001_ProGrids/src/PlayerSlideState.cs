/*
 * Ground slide state. The body keeps moving along a remembered direction that slowly follows the
 * left stick, and it gains speed on slopes it faces down. While sliding, move speed is scaled
 * through a lens handle and both drag lenses are held at 0. The drag requests are removed on Exit
 * when grounded; otherwise they stay until the next grounded callback.
 */
using UnityEngine;

[System.Serializable]
public class PlayerSlideState : PlayerPhysicsState
{
    private LensHandle<float> _moveSpeedModHandle;
    [SerializeField]
    private float             _slideAddSpeed  = 0.5f;
    [SerializeField]
    private float             _inputLerpSpeed = 1.0f;

    private Vector2           _prevInput      = Vector2.zero;

    public PlayerSlideState()
    {

    }

    public override bool CanAlignToGround()
    {
        return false;
    }

    public override void Enter(PhysicsStateParams inParams)
    {
        GetPhysics().animator.SetBool("isSliding", true);
        GetPhysics().SetUseGravity(true);
        Vector3 transformForward = transform.forward;
        // Setting y to z and then converting to Vector2 gives the facing on the ground plane, as
        // (forward.x, forward.z).
        _prevInput = transformForward.SetY(transformForward.z);
        // This clears any drag requests and callback subscription left by an earlier slide that
        // ended in the air, before new requests are added.
        OnGrounded();
        // The handle starts at _slideAddSpeed until the first grounded FixedTick replaces it with
        // the slope-based value.
        _moveSpeedModHandle = new LensHandle<float>(this, _slideAddSpeed);
        GetPhysics().moveSpeedModLens.AddRequest(_moveSpeedModHandle);
        GetPhysics().voluntaryDragModLens.AddRequest( new LensHandle<float>( this, 0 ) );
        GetPhysics().involuntaryDragModLens.AddRequest( new LensHandle<float>( this, 0 ) );
    }

    public override void Tick()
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

    public override void FixedTick()
    {
        // Leaving the ground switches to Air and starts the late-jump timer, and the early return
        // skips base.FixedTick.
        if (GetPhysics().CheckIsGrounded())
        {
            if (GetInput().HasBottomControl())
            {
                // Movement follows the normalized remembered direction, not the stick itself, so
                // steering only bends the slide.
                GetPhysics().HandleMovement( _prevInput.normalized );
            }

            Vector2 inputVector = GetInput().GetLeftStick( false );
            if (inputVector.magnitude > Mathf.Epsilon)
            {
                // At 50 physics steps a second with _inputLerpSpeed 1, each step moves the
                // direction 2% of the way toward the stick.
                _prevInput = Vector2.Lerp( _prevInput, inputVector, Time.deltaTime * _inputLerpSpeed );
            }

            if (GetPhysics().GetGroundHit().HasValue)
            {
                Vector3 groundNormal = GetPhysics().GetGroundHit().Value.normal;
                // A normal that leans along the facing means the body faces downhill, and the
                // clamp removes uphill facing.
                float forwardDotNormal = Mathf.Clamp01( Vector3.Dot( GetPhysics().transform.forward, groundNormal ) );

                float normalDotUpInv  = 1.0f - Mathf.Abs( Vector3.Dot( groundNormal, Vector3.up ) );
                // On a 30-degree slope faced straight downhill with a level forward: (1 - 0.866) ×
                // 0.5 × 0.5 ≈ 0.034, so the speed mod is about 1.034.
                _moveSpeedModHandle.value = 1 + (normalDotUpInv * forwardDotNormal * _slideAddSpeed);
                // Requests are re-evaluated so the new handle value takes effect in this step.
                GetPhysics().moveSpeedModLens.EvaluateRequests();

                GetPhysics().AlignToNormalAndDirection( groundNormal, 7);
            }
            
            if (GetInput().HasTopControl())
            {
                GetPhysics().GetSausage().Move( GetInput().GetRightStick(true), GetInput().GetTriggers() );
            }
        }
        else
        {
            GetPhysics().ChangeState(PhysicsStateType.Air);
            GetPhysics().StartLateJumpTimer();
            return;
        }

        base.FixedTick();
    }

    public override void Exit()
    {
        GetPhysics().animator.SetBool("isSliding", false);
        // Thirty percent of the current velocity is carried over as involuntary force after the
        // slide ends.
        GetPhysics().AddInvoluntaryForce(GetPhysics().rigidbody.velocity * 0.3f);
        GetPhysics().moveSpeedModLens.RemoveRequestsWithContext(this);
        if (GetPhysics().CheckIsGrounded())
        {
            GetPhysics().voluntaryDragModLens.RemoveRequestsWithContext( this );
            GetPhysics().involuntaryDragModLens.RemoveRequestsWithContext( this );
        }
        else
        {
            GetPhysics().OnGroundedCallback += OnGrounded;
        }
    }

    /// <summary>
    /// The optional parameter lets the same method be called directly from Enter and also serve as
    /// the OnGroundedCallback handler, which unsubscribes itself.
    /// </summary>
    private void OnGrounded(ActorPhysics actorPhysics = null)
    {
        GetPhysics().voluntaryDragModLens.RemoveRequestsWithContext( this );
        GetPhysics().involuntaryDragModLens.RemoveRequestsWithContext( this );
        GetPhysics().OnGroundedCallback -= OnGrounded;
    }

}
