/*
 * Moves a ball target through the _path transforms in an endless loop at _speed units per second,
 * one step per physics frame. On a hit, it spawns an explosion and a random firework.
 */
using System.Collections;
using UnityEngine;

public class PathBallTarget : BallTarget
{
	[SerializeField]
	private Transform[] _path;

	private int _pathIndex;

	private float _speed = 2f;

	private WaitForFixedUpdate _waitFixedUpdate = new WaitForFixedUpdate();

	private void OnEnable()
	{
		// _pathIndex is kept in a field, so a restarted routine heads for the same waypoint.
		StartCoroutine(FollowPathRoutine());
	}

	private IEnumerator FollowPathRoutine()
	{
		while (true)
		{
			while (_pathIndex < _path.Length)
			{
				Vector3 toNext = _path[_pathIndex].position - transform.position;
				// Each step is _speed * fixedDeltaTime, for example 2 * 0.02 = 0.04. The loop
				// exits once the target is within one step, and that leftover gap is not closed
				// before it moves on to the next waypoint.
				while (toNext.magnitude > _speed * Time.fixedDeltaTime)
				{
					transform.position += toNext.normalized * Mathf.Min(toNext.magnitude, _speed * Time.fixedDeltaTime);
					toNext = _path[_pathIndex].position - transform.position;
					yield return _waitFixedUpdate;
				}
				_pathIndex++;
			}
			_pathIndex = 0;
		}
	}

	protected override void Hit(Ball ball)
	{
		base.Hit(ball);
		Tweakables.VFX.genericExplosion.Spawn(ObjectPool.instance.transform, transform.position);
		ParticleSystem particleSystem = WadeUtils.Random(Tweakables.VFX.fireworks).Spawn<ParticleSystem>(ObjectPool.instance.transform, transform.position);
		ParticleSystem.MainModule main = particleSystem.main;
		// The firework starts 0.15s after the explosion.
		main.startDelay = 0.15f;
	}
}
