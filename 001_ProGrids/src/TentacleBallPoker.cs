/*
 * Pushes balls that the tentacle hand touches and plays a poke sound. The velocity is the hand's
 * world displacement since the last LateUpdate, so it is a distance per frame, not per second.
 * OnCollisionEnter posts the sound under one shared cooldown, with a parameter set from relative
 * speed. Separately, it applies a force to the ball under a per-ball cooldown, caching each
 * rigidbody's BallPhysics lookup.
 */
using System.Collections.Generic;
using Fabric;
using UnityEngine;
using UnityEngine.Serialization;

public class TentacleBallPoker : Actor
{
	#region Editor
	#region Public Fields
	[SerializeField] private float _hitForceScale = 1f;
	[SerializeField] private float _hitCooldownTime = 0.3f;
	[SerializeField] private float _minHitVelocity = 0.3f; //	the minimum velocity for the ball to get when hit by the poker
	[SerializeField] private FloatRange _hitForceRange = new FloatRange(0.5f, 3f);
	#endregion
	#region Private Fields
	private float _lastHitTime = 0f;

	private Vector3 _lastPosition = Vector3.zero;

	/// <summary>
	/// Null lookups are cached too, so a body without BallPhysics is only checked once.
	/// </summary>
	private Dictionary<Rigidbody, BallPhysics> _hitBallMap = new Dictionary<Rigidbody, BallPhysics>();
	private Dictionary<BallPhysics, float> _ballLastHitTimeMap = new Dictionary<BallPhysics, float>();
	#endregion
	#endregion

	#region Unity Functions
	private Vector3 velocity { get { return transform.position - _lastPosition; } }

	private void LateUpdate()
	{
		_lastPosition = transform.position;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (Time.time - _lastHitTime > _hitCooldownTime)
		{
			//	Play sound.
			if (collision.rigidbody)
			{
				float relativeVelocity = (collision.rigidbody.velocity - this.velocity).magnitude;
				// Below the range minimum, no sound is played and the sound cooldown is not
				// restarted.
				if (relativeVelocity > _hitForceRange.min)
				{
					// With the default range 0.5 to 3, a relative speed of 1.75 maps to 0.5 before
					// easing.
					float inverseLerp = _hitForceRange.InverseLerp(relativeVelocity);
					float eased = Tweakables.Common.easeInCurve.Evaluate(inverseLerp);
					GameSounds.PostEvent(GameSound.SFX_AQ_TentaclePoke, this.gameObject);
					GameSounds.PostEvent(GameSound.SFX_AQ_TentaclePoke, EventAction.SetParameterValue, eased, this.gameObject);

					_lastHitTime = Time.time;
				}
			}
		}

		if (!collision.rigidbody)
			return;

		//	Get ball.
		BallPhysics ball = null;
		if (_hitBallMap.ContainsKey(collision.rigidbody))
		{
			ball = _hitBallMap[collision.rigidbody];
		}
		else
		{
			ball = collision.rigidbody.GetComponent<BallPhysics>();
			_hitBallMap.Add(collision.rigidbody, ball);
		}

		if (ball)
		{
			//	Apply force relative to this transform's velocity.
			bool ballHit = !_ballLastHitTimeMap.ContainsKey(ball);
			// A ball that was never hit may be pushed at once; otherwise its own cooldown must
			// have passed.
			if (!ballHit)
			{
				float hitTime = Time.time - _ballLastHitTimeMap[ball];
				if (hitTime > _hitCooldownTime)
					ballHit = true;
			}

			if(ballHit)
			{
				Vector3 ballForce = velocity;
				// A short push is raised to _minHitVelocity in length. A zero displacement
				// normalizes to zero, so no force is applied.
				if (ballForce.magnitude < _minHitVelocity)
					ballForce = ballForce.normalized * _minHitVelocity;
				ball.AddInvoluntaryForce(ballForce * _hitForceScale);

				_ballLastHitTimeMap[ball] = Time.time;
			}
		}
	}
	#endregion Unity Functions
}
