/*
 * Defines the input surface that actor controllers read: sticks, drop and lift triggers, two jump,
 * dash and pause buttons, and a full-control flag. Here the basic stick, trigger and button
 * queries return zero or false, so a subclass overrides only what its source supports. AnyInput
 * and the buffered jump checks are built on top of those overrides. The buffered checks compare
 * the current time with the last stored press times.
 */
using UnityEngine;

public class ActorInput : EvreNix
{
    /// <summary>
    /// Full control holds only while every request agrees, because the requests are combined with
    /// LensUtils.AllTrue.
    /// </summary>
    public LensManager<bool> fullControlLens = new LensManager<bool>(requests => LensUtils.AllTrue(requests));

    /// <summary>
    /// Window, in seconds, during which a recent jump press still counts as pressed.
    /// </summary>
    protected float _inputBufferTime = 0.16f;

    protected float _lastJumpInputTime;
    protected float _lastJump2InputTime;

    #region General
    public virtual bool HasFullControl()
    {
        return fullControlLens;
    }

    public virtual bool AnyInput()
    {
        // Analog values count as input once they exceed Mathf.Epsilon, so any nonzero stick or
        // trigger reading makes this true.
        return GetLeftStick().magnitude > Mathf.Epsilon || GetRightStick().magnitude > Mathf.Epsilon
            || GetDropTrigger() > Mathf.Epsilon || GetLiftTrigger() > Mathf.Epsilon
            || JumpPressedOrBuffered()
            || Jump2PressedOrBuffered()
            || DashPressed()
            || Dash2Pressed();
    }
    #endregion

    #region Movement
    public virtual Vector2 GetLeftStick(bool cameraRelative = false)
    {
        return Vector2.zero;
    }

    public virtual Vector2 GetRightStick(bool cameraRelative = false)
    {
        return Vector2.zero;
    }
    #endregion

    #region Dropping/lifting
    public virtual float GetDropTrigger()
    {
        return 0;
    }
    public virtual float GetLiftTrigger()
    {
        return 0;
    }

    public Vector2 GetTriggers()
    {
        // Drop goes in x and lift in y.
        return new Vector2(GetDropTrigger(), GetLiftTrigger());
    }

    public virtual bool DropTriggerPressed()
    {
        return false;
    }

    public virtual bool DropTriggerHeld()
    {
        return false;
    }

    public virtual bool LiftTriggerPressed()
    {
        return false;
    }

    public virtual bool LiftTriggerHeld()
    {
        return false;
    }
    #endregion

    #region Jumping
    public virtual bool JumpPressed()
    {
        return false;
    }

    public virtual bool JumpHeld()
    {
        return false;
    }

    public virtual bool JumpPressedOrBuffered()
    {
        // Example: with a press stored at t = 10.00, this is still true at 10.10 (0.10 < 0.16) but
        // false at 10.20.
        return JumpPressed() || (Time.time - _lastJumpInputTime) < _inputBufferTime;
    }

    public void ClearJumpBuffer()
    {
        // Time.time minus negative infinity is positive infinity, which never falls below the
        // window, so the buffer stays empty until a new press time is stored.
        _lastJumpInputTime = float.NegativeInfinity;
    }

    public virtual bool Jump2Pressed()
    {
        return false;
    }

    public virtual bool Jump2Held()
    {
        return false;
    }

    public virtual bool Jump2PressedOrBuffered()
    {
        return Jump2Pressed() || (Time.time - _lastJump2InputTime) < _inputBufferTime;
    }

    public void ClearJump2Buffer()
    {
        _lastJump2InputTime = float.NegativeInfinity;
    }
    #endregion

    #region Dashing
    public virtual bool DashPressed()
    {
        return false;
    }

    public virtual bool DashHeld()
    {
        return false;
    }

    public virtual bool Dash2Pressed()
    {
        return false;
    }

    public virtual bool Dash2Held()
    {
        return false;
    }
    #endregion

    #region Pausing
    public virtual bool PausePressed()
    {
        return false;
    }

    public virtual bool PauseHeld()
    {
        return false;
    }

    public virtual bool Pause2Pressed()
    {
        return false;
    }

    public virtual bool Pause2Held()
    {
        return false;
    }
    #endregion
}
