/*
 * On Start, with probability _spawnChance, spawns one bug and places it relative to this spawner.
 * In the Coinz state, a ball critter may also become golden. The public `used` flag records that a
 * spawn happened.
 */
using UnityEngine;

public class BugSpawn : EvreNix 
{
	[HideInInspector] public bool used = false;
	
	[SerializeField] private GameObject _bugPrefab = null;
	[SerializeField] private Vector3 _relativeOffset = Vector3.zero;
	[SerializeField] private bool _randomRotation = true;
	[SerializeField] private float _relativeBugScale = 1f;
	[SerializeField] [Range(0f, 1f)] private float _spawnChance = 0.7f;
	
	private void Start()
	{
		// Random.value lies in [0, 1], so a chance of 0.7 spawns on about 70% of starts, and a
		// chance of 0 never spawns.
		if (_bugPrefab && Random.value < _spawnChance)
		{
			used = true;
			GameObject spawnedBug = _bugPrefab.Spawn(ObjectPool.instance.transform);

			if (GameManager.GSM.IsInState(GameStateType.Coinz))
			{
				if (Random.value < Tweakables.GameModes.goldBugChance) //	chance to be golden bug.
				{
					if (spawnedBug.GetComponent<BallCritter>())	//	only ball critters can become golden.
					{
						spawnedBug.AddComponent<CritterCoin>();
					}
				}
			}

			// The offset is rotated into the spawner's frame, so an offset of (0, 0, 1) lands one
			// unit along the spawner's forward axis.
			spawnedBug.transform.position = transform.position + transform.rotation * _relativeOffset;
			// Points the bug's forward along the spawner's up axis, and uses the spawner's forward
			// as its up hint.
			spawnedBug.transform.LookAt(spawnedBug.transform.position + transform.up, transform.forward);
			// Sets an absolute scale, so the prefab's own scale is replaced rather than
			// multiplied.
			spawnedBug.transform.localScale = Vector3.one * _relativeBugScale;
			if (_randomRotation)
				spawnedBug.transform.rotation *= Quaternion.Euler(0f, Random.value * 360f, 0f);
		}
	}
}
