using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A short burst along the stick (or the facing when the stick is idle) at dash speed, with
/// gravity off, lasting the ground or air dash time. Bodies run into during the dash are knocked
/// away. A jump press during the dash gives a stronger dash jump. After the dash the player falls
/// back to the grounded or air state and cannot dash again until the cooldown ends.
/// </summary>
[System.Serializable]
public class PlayerDashState : PlayerPhysicsState
{
	private Vector3 _dashVelocity;
	private float _dashStartTime;
	private float _dashTime;
	private float _dashHitForce;
	private float _lastDashEndTime = float.NegativeInfinity;

	/// <summary>
	/// Instance ID of each body hit, with the time of the hit, so one body is hit at most once per
	/// dash hit cooldown.
	/// </summary>
	private Dictionary<int, float> _hitTimes = new Dictionary<int, float>();

	/// <summary>
	/// True until the dash cooldown has passed since the last dash ended.
	/// </summary>
	public bool OnCooldown()
	{
		return Time.time < _lastDashEndTime + Tweakables.Player.dashCooldownTime;
	}

	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);

		PlayerInfo info = GetPlayer().GetInfo();
		info.hasDashed = true;
		info.UpdateStat(GameStats.Dashes);

		bool grounded = GetPhysics().IsGrounded();
		_dashTime = grounded ? Tweakables.Player.groundDashTime : Tweakables.Player.airDashTime;
		_dashHitForce = grounded ? Tweakables.Player.groundDashHitForce : Tweakables.Player.airDashHitForce;
		_dashStartTime = Time.time;
		_hitTimes.Clear();

		// The stick sets the direction; with the stick idle the player dashes the way it faces.
		Vector2 input = GetInput().GetLeftStick(true);
		Vector3 direction = input.sqrMagnitude > WadeUtils.EPSILON
			? new Vector3(input.x, 0f, input.y)
			: GetPhysics().transform.forward.SetY(0f);
		if (direction.sqrMagnitude < WadeUtils.EPSILON)
		{
			direction = Vector3.forward;
		}
		_dashVelocity = direction.normalized * Tweakables.Player.dashSpeed * (float)GetPhysics().moveSpeedModLens;

		GetPhysics().SetUseGravity(false);
		// The whole body takes the dash velocity, and earlier knock-back is dropped.
		GetPhysics().SetVelocity(VelocityType.All, _dashVelocity);
		GetPhysics().SetVelocity(VelocityType.Involuntary, Vector3.zero);

		GameSounds.PostEvent(GameSound.SFX_Player_StartDash, GetPhysics().gameObject);
		Vibrate(Tweakables.Player.dashStartVibration);
	}

	public override void Tick()
	{
		if (GetInput().HasBottomControl() && GetInput().AnyJumpPressed() && GetPhysics().CanJump())
		{
			Vibrate(Tweakables.Player.dashJumpVibration);
			GetPhysics().DoJump(Tweakables.Player.jumpForce * Tweakables.Player.dashJumpForceMod);
		}
	}

	public override void FixedTick()
	{
		if (Time.time >= _dashStartTime + _dashTime)
		{
			GetPhysics().ChangeState(GetPhysics().CheckIsGrounded() ? PhysicsStateType.Grounded : PhysicsStateType.Air);
			return;
		}

		// The butt holds the dash velocity for the whole dash; the head still swings freely.
		GetPhysics().SetVelocity(VelocityType.Controlled, _dashVelocity);
		GetPhysics().rigidbody.velocity = _dashVelocity;

		if (GetInput().HasTopControl())
		{
			GetPhysics().GetSausage().Move(GetInput().GetRightStick(true), GetInput().GetTriggers(), 1f);
		}

		base.FixedTick();
	}

	public override void CollisionEnter(Collision collision)
	{
		Rigidbody otherRB = collision.rigidbody;
		if (!otherRB || GetPhysics().ContainsRB(otherRB))
		{
			return;
		}

		// A body segment is treated as its player.
		ActorPhysics otherPhysics = otherRB.GetComponent<ActorPhysics>();
		if (!otherPhysics)
		{
			PlayerBodyPiece bodyPiece = otherRB.GetComponent<PlayerBodyPiece>();
			if (bodyPiece)
			{
				otherPhysics = bodyPiece.GetPhysics();
			}
		}

		int hitID = otherPhysics ? otherPhysics.GetInstanceID() : otherRB.GetInstanceID();
		float lastHitTime;
		if (_hitTimes.TryGetValue(hitID, out lastHitTime) && Time.time < lastHitTime + Tweakables.Player.dashHitCooldownTime)
		{
			return;
		}
		_hitTimes[hitID] = Time.time;

		// The push leans toward the dash direction by the intention weight and a little upward.
		Vector3 toOther = (otherRB.position - GetPhysics().transform.position).SetY(0f).normalized;
		Vector3 hitDirection = Vector3.Lerp(toOther, _dashVelocity.normalized, Tweakables.Player.dashHitIntentionWeight);
		hitDirection.y = Tweakables.Player.dashHitUpForce;
		hitDirection = hitDirection.normalized * _dashHitForce;

		GameSounds.PostEvent(GameSound.SFX_Player_HitDash, GetPhysics().gameObject);
		Vibrate(Tweakables.Player.dashHitVibration);

		if (otherPhysics)
		{
			if (otherPhysics.ignoreHitReactLens)
			{
				return;
			}

			PlayerPhysics otherPlayerPhysics = otherPhysics as PlayerPhysics;
			if (otherPlayerPhysics)
			{
				if (otherPlayerPhysics.IsInState(PhysicsStateType.Respawn))
				{
					return;
				}

				otherPlayerPhysics.GetPlayer().GetInfo().UpdateStat(GameStats.HitByDashes);
			}

			GetPlayer().GetInfo().UpdateStat(GameStats.DashHits);
			otherPhysics.lastDashHitter = GetPlayer();
			otherPhysics.lastPoundHitter = null;
			// The damage is half the push, cut to a whole number, as for pounds.
			otherPhysics.ReactToBodyHit(GetPhysics(), (int)(hitDirection.magnitude / 2f), hitDirection);
			otherPhysics.AddInvoluntaryForce(hitDirection);
		}
		else if (!otherRB.isKinematic)
		{
			Hittable hittable = otherRB.GetComponent<Hittable>();
			if (hittable && !hittable.Hit(hitDirection))
			{
				return;
			}

			Vector3 force = hitDirection.normalized * Tweakables.Player.dashPushRawForceMod;
			otherRB.AddForce(force, ForceMode.Impulse);
			// Tumbles the body away from the player around a flat axis across the push.
			otherRB.AddTorque(-Vector3.Cross(force.normalized, Vector3.up) * Tweakables.Player.dashPushRawTorqueMod, ForceMode.Impulse);
		}
	}

	public override void Exit()
	{
		base.Exit();
		_lastDashEndTime = Time.time;
		GetPhysics().SetUseGravity(true);
	}

	private void Vibrate(VibrationData template)
	{
		PlayerInfo info = GetPlayer().GetInfo();
		if (info.HasInputDevice() && Vibrator.DoesExist())
		{
			Vibrator.instance.Vibrate(new VibrationData(info.inputDevice, template));
		}
	}
}
