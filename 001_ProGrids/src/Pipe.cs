/*
 * Animates a pump value on the pipe's material. On the frame that value crosses a threshold, it
 * launches a pooled garbage item or trash bot out of the pipe's back with a randomised push.
 * Calling Pump restarts any pump in progress. Each launched object ignores collisions with the
 * pipe's parent collider for one second so it can leave the pipe.
 */
using System.Collections;
using UnityEngine;

public class Pipe : EvreNix
{
	private ParticleSystem _sprayVFX;
	[SerializeField] private float _pumpTime = 0.5f;
	[SerializeField] private FloatRange _pumpRange = new FloatRange(0.07f, 0.7f);
	[SerializeField] private float _minFirePump = 0.52f;
	[SerializeField] private float _fireRandomFactor = 0.3f;
	[SerializeField] private FloatRange _fireForceRange = new FloatRange(3f, 7f);
	private Coroutine _pumpRoutine;
	private Collider _pipeCollider;

	private void Awake()
	{
		// The shader starts at the bottom of the pump range until the first pump runs.
		renderer.material.SetFloat("_Pump", _pumpRange.min);
		_sprayVFX = GetComponentInChildren<ParticleSystem>();
		// The collider ignored at launch belongs to the parent, so a Pipe needs a parent that has
		// a Collider.
		_pipeCollider = transform.parent.GetComponent<Collider>();
	}

	private void Update()
	{
	}

	private void Fire(bool spawnGarbage)
	{
		if (!Singleton<GarbageManager>.DoesExist())
		{
			return;
		}

		Rigidbody firedRB = null;

		if (spawnGarbage)
		{
			var garbage = GarbageManager.GetGarbagePrefab().Spawn(ObjectPool.instance.transform);
			// Spawned objects appear two units along -forward, the same direction they are then
			// pushed.
			garbage.transform.position = transform.position - (transform.forward * 2f);
			garbage.transform.rotation = Quaternion.Euler(Random.insideUnitSphere * 180f);
			firedRB = garbage.rigidbody;
		}
		else
		{
			var trashBot = GarbageManager.GetBotPrefab().Spawn(ObjectPool.instance.transform);
			trashBot.GetBotPhysics().ChangeState(PhysicsStateType.CritterBall, null);
			trashBot.transform.position = transform.position - (transform.forward * 2f);
			trashBot.transform.rotation = Quaternion.Euler(Random.insideUnitSphere * 180f);
			firedRB = trashBot.rigidbody;
		}

		// A unit-circle offset scaled by _fireRandomFactor bends the -forward direction slightly.
		// The push strength is drawn from _fireForceRange and applied as a velocity change, so it
		// does not depend on mass.
		var fireDir = -transform.forward + (transform.InverseTransformDirection(Random.insideUnitCircle) * _fireRandomFactor);
		firedRB.AddForce(fireDir.normalized * _fireForceRange.Random, ForceMode.VelocityChange);
		StartCoroutine(TempIgnoreCollisionRoutine(firedRB));
		_sprayVFX.Play();
	}

	private IEnumerator TempIgnoreCollisionRoutine(Rigidbody firedRB)
	{
		var colliders = firedRB.GetComponentsInChildren<Collider>();

		for (var i = 0; i < colliders.Length; i++)
		{
			Physics.IgnoreCollision(colliders[i], _pipeCollider);
		}

		yield return new WaitForSeconds(1f);

		for (var i = 0; i < colliders.Length; i++)
		{
			Physics.IgnoreCollision(colliders[i], _pipeCollider, false);
		}
	}

	[ContextMenu("Pump")]
	public void Pump(bool spawnGarbage = true)
	{
		if (_pumpRoutine != null)
		{
			StopCoroutine(_pumpRoutine);
		}

		_pumpRoutine = StartCoroutine(PumpRoutine(spawnGarbage));
	}

	private IEnumerator PumpRoutine(bool spawnGarbage)
	{
		var prevPump = 0f;
		var timer = 0f;

		while (timer < _pumpTime)
		{
			timer += Time.deltaTime;
			var pump = _pumpRange.Lerp(timer / _pumpTime);
			renderer.material.SetFloat("_Pump", pump);

			// Comparing with prevPump fires only on the frame the value first reaches
			// _minFirePump, so one pump launches at most one object.
			if (pump >= _minFirePump && prevPump < _minFirePump)
			{
				Fire(spawnGarbage);
			}

			prevPump = pump;
			yield return null;
		}

		// Clearing the handle lets Pump tell that no pump is running.
		_pumpRoutine = null;
	}
}
