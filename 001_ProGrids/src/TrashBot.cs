/*
 * Drives a garbage-eating critter's body: it holds one Garbage target, counts eats, grows its
 * uniform scale toward a burst size, and tints its eyes and glow particles. The eat, ball and
 * explode states call SetEatTarget, IsLungeBlocked, FinishEat and GrowToBurst, while
 * TrashBotPhysics decides which state runs. OnEnable resets the eat count, scale and colours, and
 * OnDisable stops both coroutines, so a pooled bot restarts in the same condition each time it is
 * enabled.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[SelectionBase]
public class TrashBot : GroundBallCritter
{
	/// <summary>
	/// Current food. Only SetEatTarget writes this field, and it keeps the target's used flag set
	/// for as long as the target is held.
	/// </summary>
	private Garbage _eatTarget;
	private TrashBotPhysics _botPhysics;
	private SkinnedMeshRenderer _skinnedMesh;

	private Coroutine _changeEmoteRoutine;
	[SerializeField] [FormerlySerializedAs("_emoteVFX")] private ParticleSystem[] _glowVFX;
	[SerializeField] private ParticleSystem _warningVFX;

	[SerializeField] [Header("Body")] private float _leanFactor = 5;
	
	/// <summary>
	/// Eats so far. When this reaches _eatsToBurst in FinishEat, the bot switches to the explode
	/// state instead of taking another growth step.
	/// </summary>
	private int _currentEats;
	private Coroutine _burstScaleRoutine;

	private Color _defaultEmoteColor = Color.yellow;
	[SerializeField] [Header("Emotes")] private Color _warningEmoteColor = Color.red;
	[SerializeField] private float _changeEmoteTime = 0.6f;

	[SerializeField] [Header("Grow")] private int _eatsToBurst = 5;
	[SerializeField] private int _initCurrentEats = 3;
	[SerializeField] private FloatRange _burstScaleRange = new FloatRange(1, 2.5f);
	[SerializeField] private float _burstScaleTime = 1;
	[SerializeField] private AnimationCurve _scaleCurve = new AnimationCurve();

	public float GetLeanFactor() => _leanFactor;
	public Garbage GetEatTarget() => _eatTarget;
	public TrashBotPhysics GetBotPhysics() => _botPhysics;
	public SkinnedMeshRenderer GetSkinnedMesh() => _skinnedMesh;
	public int GetEatsToBurst() => _eatsToBurst;

	protected override void Awake()
	{
		base.Awake();
		
		_botPhysics = GetComponent<TrashBotPhysics>();
		_skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();

		// The NavMeshAgent no longer moves the transform itself, so the states place the body
		// through the rigidbody and transform.
		GetNavAgent().updatePosition = false;
	}

	protected override void Start()
	{
		base.Start();
		
		// This should help with all the pieces sticking out of the unit
		var legs = GetComponent<TrashBotLegController>();
		// Each leg's IK object carries a collider, and each of those is told to ignore the body's
		// own collider.
		foreach (TrashBotLegController.LegData leg in legs.GetLegData()) 
		{
			Collider legCollider = leg.ik.GetComponentInChildren<Collider>();
			Physics.IgnoreCollision(legCollider, collider);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (Singleton<GarbageManager>.DoesExist())
		{
			GarbageManager.RegisterTrashBot(this);
		}
		
		_timeSinceHit = 0;
		
		_currentEats = _initCurrentEats;
		// The float cast matters: with the defaults 3 and 5, integer division would give 0, while
		// the cast gives 0.6. That fraction is passed to the range, so a fresh bot starts
		// part-grown.
		transform.localScale = Vector3.one * _burstScaleRange.Lerp((float) _currentEats / _eatsToBurst);

		_skinnedMesh.material.SetColor("_EyeColor", _defaultEmoteColor);
		for (int i = 0; i < _glowVFX.Length; i++)
		{
			ParticleSystem.MainModule main = _glowVFX[i].main;
			main.startColor = _defaultEmoteColor.SetA(main.startColor.color.a);
		}
		_changeEmoteRoutine = null;
	}

	public override void OnHit()
	{
		// A bot that is already bursting ignores hits, and any other state is dropped for the ball
		// state.
		if (_botPhysics.IsInState(PhysicsStateType.TrashBotExplode)) return;
		_botPhysics.ForceChangeState(PhysicsStateType.CritterBall);
	}

	public void SetEatTarget(Garbage eatTarget)
	{
		// The same target, including null to null, changes nothing.
		if (_eatTarget == eatTarget) return;
		
		if (_eatTarget)
		{
			_eatTarget.used = false;
			// When switching straight to another target, the old one keeps its rigidbody setting.
			// Only clearing to null makes it non-kinematic again, which undoes the freeze from a
			// lunge.
			if (!eatTarget)
				_eatTarget.rigidbody.isKinematic = false;
		}

		_eatTarget = eatTarget;
		if (_eatTarget != null)
		{
			_eatTarget.used = true;
		}
	}

	public bool IsLungeBlocked(Garbage garbage)
	{
		var eatState = _botPhysics.GetState<TrashBotEatGarbageState>();
		float range = eatState.GetLungeHeight() + GetNavAgent().baseOffset;

		// The garbage's own colliders are switched off so the upward ray cannot hit the garbage
		// itself. The range is the lunge height plus the agent base offset, for example 0.7 + 0.5
		// = 1.2 with a 0.5 offset, and any ground-layer hit within it counts as blocked.
		garbage.SetCollidersEnabled(false);
		int numHits = Physics.RaycastNonAlloc(garbage.transform.position, Vector3.up, _groundCheckHits, range, GetGroundCheckLayer(), QueryTriggerInteraction.Ignore);
		garbage.SetCollidersEnabled(true);

		return numHits > 0;
	}

	public Coroutine FinishEat()
	{
		SetEatTarget(null);
		_currentEats++;

		// Equality decides the burst. With the defaults, the fourth eat grows the bot to a 4/5
		// fraction, while the fifth switches to explode and returns null, so a caller's yield
		// waits only one frame.
		if (_currentEats == _eatsToBurst)
		{
			_botPhysics.ChangeState(PhysicsStateType.TrashBotExplode);
			return null;
		}

		var targetScale = _burstScaleRange.Lerp((float) _currentEats / _eatsToBurst);
		return ChangeScale(targetScale);
	}

	public Coroutine GrowToBurst()
	{
		if (_changeEmoteRoutine != null)
			StopCoroutine(_changeEmoteRoutine);
		// A running colour fade is replaced rather than stacked, so the eyes fade from whatever
		// colour they currently show.
		_changeEmoteRoutine = StartCoroutine(ChangeEmoteRoutine(_warningEmoteColor));
		_warningVFX.Play();
		
		// The returned coroutine lets the explode state wait for full size.
		return ChangeScale(_burstScaleRange.max);
	}

	public Coroutine ChangeScale(float targetScale)
	{
		// Only one scale animation runs at a time, and a new target restarts from the current
		// scale.
		if (_burstScaleRoutine != null)
			StopCoroutine(_burstScaleRoutine);
		_burstScaleRoutine = StartCoroutine(ScaleRoutine(targetScale));
		return _burstScaleRoutine;
	}

	private IEnumerator ScaleRoutine(float targetScale)
	{
		Vector3 startScale = transform.localScale;
		Vector3 endScale = Vector3.one * targetScale;

		float timer = 0;
		while (timer < _burstScaleTime)
		{
			timer += Time.deltaTime;
			// The curve maps normalized time, and LerpUnclamped lets curve values outside 0 to 1
			// overshoot or undershoot the end scale.
			float alpha = _scaleCurve.Evaluate(timer / _burstScaleTime);
			transform.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
			yield return null;
		}

		_burstScaleRoutine = null;
	}

	private IEnumerator ChangeEmoteRoutine(Color targetColor)
	{
		Color startColor = _skinnedMesh.material.GetColor("_EyeColor");

		float timer = 0;
		while (timer < _changeEmoteTime)
		{
			// Time advances in fixed steps to match the WaitForFixedUpdate yield. Each glow start
			// colour keeps its own alpha, and only its RGB follows the eye colour.
			timer += Time.fixedDeltaTime;
			Color newColor = Color.Lerp(startColor, targetColor, timer / _changeEmoteTime);
			_skinnedMesh.material.SetColor("_EyeColor", newColor);
			for (int i = 0; i < _glowVFX.Length; i++)
			{
				ParticleSystem.MainModule main = _glowVFX[i].main;
				main.startColor = newColor.SetA(main.startColor.color.a);
			}

			yield return _waitForFixedUpdate;
		}

		_changeEmoteRoutine = null;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		// A held target may still be kinematic from a lunge, so it is released and can fall after
		// this bot is disabled.
		if (_eatTarget)
			_eatTarget.rigidbody.isKinematic = false;
		
		if (Singleton<GarbageManager>.DoesExist())
		{
			GarbageManager.DeregisterTrashBot(this);
		}
		
		_warningVFX.Stop();
		
		// The stored references are cleared along with stopping, so later null checks start fresh.
		if (_changeEmoteRoutine != null)
		{
			StopCoroutine(_changeEmoteRoutine);
			_changeEmoteRoutine = null;
		}
		
		if (_burstScaleRoutine != null)
		{
			StopCoroutine(_burstScaleRoutine);
			_burstScaleRoutine = null;
		}
	}
	
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawSphere(transform.position, 0.15f);
		
		Color newColor = Color.red;
		Vector3 endPos = Vector3.zero;
		// A green line and sphere mark the nearest navmesh point within the attach distance, using
		// area mask 1. Red ones run to the world origin when no point is found.
		if (NavMesh.SamplePosition(transform.position, out _navHit, _maxNavMeshAttachDist, 1))
		{
			newColor = Color.green;
			endPos = _navHit.position;
		}
		
		Gizmos.color = newColor;
		Gizmos.DrawLine(transform.position, endPos);
		Gizmos.DrawSphere(endPos, 0.15f);
	}
}
