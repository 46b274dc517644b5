/*
 * Plays the bot's burst. The bot turns toward the camera, grows to full size and waits until it
 * faces the camera. It then spawns a replacement bot in the ball state, scatters as many garbage
 * pieces as the eats needed to burst, plays an effect and a sound, and kills itself. Camera follow
 * is registered on entry and removed both before the kill and in Exit.
 */
using System.Collections;
using UnityEngine;

public class TrashBotExplodeState : TrashBotPhysicsState
{
	[SerializeField] private ParticleSystem _explodeVFX;

	private Coroutine _explodeRoutine;

	[SerializeField] private float _camLookLerpSpeed = 10;
	[SerializeField] private FloatRange _burstForceRange = new FloatRange(5, 10);
	[SerializeField] private float _waitTime = 0.7f;

	public override void Enter(PhysicsStateParams inParams)
	{
		base.Enter(inParams);
		// The camera does not follow the burst at day end or game over.
		if (!GameManager.GSM.AnyStateActive(new GameStateType[] { GameStateType.AdventureDayEnd, GameStateType.GameOver }))
		{
			CameraManager.RegisterFollowTarget(GetPhysics().transform, 1f);
		}
		_explodeRoutine = StartCoroutine(ExplodeRoutine());
	}

	public override void FixedTick()
	{
		// Only the horizontal direction to the camera is used, so the bot turns without tilting.
		var toCam = Singleton<CameraManager>.instance.transform.position - GetBot().transform.position;
		toCam = toCam.SetY(0);
		GetBot().transform.LerpLookAt(GetBot().transform.position + toCam, Vector3.up, Time.fixedDeltaTime * _camLookLerpSpeed);
	}

	private void StickLegs()
	{
		for (int i = 0; i < GetLegs().GetLegData().Length; i++)
		{
			TrashBotLegController.LegData leg = GetLegs().GetLegData()[i];
			leg.ik.enabled = true;
			Vector3 targetPos = GetBot().transform.TransformDirection(leg.initOffset);
			// Split the difference for a smoother ground plant
			targetPos = Vector3.Lerp(targetPos, Vector3.down, 0.75f);
			leg.stepRoutine = GetLegs().StartCoroutine(GetLegs().StepRoutine(leg, targetPos));
		}
	}

	private IEnumerator ExplodeRoutine()
	{
		StickLegs();
		
		// This waits for the scale coroutine that GrowToBurst starts, along with the warning
		// colour and effect.
		yield return GetBot().GrowToBurst();
	
		// A dot of 0.8 is about 37 degrees off the camera direction. The wait is skipped at day
		// end or game over.
		if (!GameManager.GSM.AnyStateActive(new GameStateType[] { GameStateType.AdventureDayEnd, GameStateType.GameOver }))
		{
			// Wait for the bot to turn and face the camera
			Vector3 toCam = Singleton<CameraManager>.instance.transform.position - GetBot().transform.position;
			toCam = toCam.SetY(0);
			// toCam is normalized, so the 0.8 threshold does not depend on camera distance.
			while (Vector3.Dot(GetBot().transform.forward.SetY(0).normalized, toCam.normalized) < 0.8f)
			{
				yield return null;
				toCam = Singleton<CameraManager>.instance.transform.position - GetBot().transform.position;
				toCam = toCam.SetY(0);
			}
		}
		
		// The legs are planted again because the bot may have turned since the first plant.
		StickLegs();
		
		float timer = 0;
		while (timer < _waitTime)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		Vector3 spawnPos = GetBot().transform.position;
		Quaternion spawnRot = Quaternion.Euler(Random.insideUnitSphere * 360);
		TrashBot newBot = GarbageManager.GetBotPrefab().Spawn(ObjectPool.instance.transform, spawnPos, spawnRot);
		newBot.GetBotPhysics().ChangeState(PhysicsStateType.CritterBall);
		// VelocityChange ignores mass, so with the default range the new bot leaves at 10 upward
		// plus up to 3 sideways.
		newBot.rigidbody.AddForce((Vector3.up + Random.insideUnitSphere.SetY(0) * 0.3f) * _burstForceRange.max, ForceMode.VelocityChange);

		for (int i = 0; i < GetBot().GetEatsToBurst(); i++)
		{
			var spawnDir = Random.insideUnitSphere.normalized;
			// Flipping y keeps every piece in the upper hemisphere. Each piece starts 0.3 from the
			// centre and gets a speed drawn from the range.
			spawnDir.y = Mathf.Abs(spawnDir.y);
			spawnPos = GetBot().transform.position + spawnDir * 0.3f;
			spawnRot = Quaternion.Euler(Random.insideUnitSphere * 360);
			Garbage garbage = GarbageManager.GetGarbagePrefab().Spawn(ObjectPool.instance.transform, spawnPos, spawnRot);
			garbage.rigidbody.AddForce(spawnDir * _burstForceRange.Random, ForceMode.VelocityChange);
		}

		_explodeVFX.Spawn(ObjectPool.instance.transform, GetBot().transform.position);
		GameSounds.PostEvent(GameSound.SFX_Misc_SmokePoof, gameObject);

		// The follow target is removed before Kill, and Exit removes it again when the routine is
		// cut short.
		if (Singleton<CameraManager>.DoesExist())
		{
			CameraManager.DeregisterFollowTarget(GetPhysics().transform);
		}
		
		GetBot().Kill();
	}

	public override void Exit()
	{
		base.Exit();
		if (Singleton<CameraManager>.DoesExist())
		{
			CameraManager.DeregisterFollowTarget(GetPhysics().transform);
		}
		if (_explodeRoutine != null)
		{
			StopCoroutine(_explodeRoutine);
			_explodeRoutine = null;
		}
	}
}
