/*
 * Keeps a scene-wide registry of live garbage and trash bots, which register and deregister
 * themselves. When a deregistration drops a count below its minimum, a random active pipe pumps
 * out a replacement. It also draws garbage prefabs at random by weight and hands a bot a grounded,
 * unused target to eat.
 */
using System.Collections.Generic;
using UnityEngine;

public class GarbageManager : Singleton<GarbageManager>
{
	#region Static API
	[SerializeField] private TrashBot _botPrefab;
	[SerializeField] private List<Garbage> _garbagePrefabs;
	[SerializeField] private Pipe[] _pipes;
	[SerializeField] public bool respawn;
	[SerializeField] private int _minGarbageCount = 10;
	[SerializeField] private int _minBotCount = 4;
	private List<TrashBot> _activeBots = new List<TrashBot>();
	private List<Garbage> _activeGarbages = new List<Garbage>();

	public static TrashBot GetBotPrefab() { return instance._botPrefab; }

	public static Garbage GetGarbagePrefab()
	{
		var keys = new Dictionary<Garbage, float>();
		foreach (var prefab in instance._garbagePrefabs)
		{
			// Each prefab gets a uniform random value scaled by its weight. For example, weights 1
			// and 3 give keys in [0,1) and [0,3), so the heavier prefab sorts to the front more
			// often.
			keys[prefab] = Random.value * prefab.GetSpawnWeight();
		}
		instance._garbagePrefabs.Sort((x, y) =>
		{
			// A random key per prefab weights the draw toward higher _spawnWeight but is not an
			// exact weighted pick; an empty list throws.
			var valx = keys[x];
			var valy = keys[y];
			return valy.CompareTo(valx);
		});
		return instance._garbagePrefabs[0];
	}

	public static void RegisterTrashBot(TrashBot trashBot)
	{
		instance._activeBots.Add(trashBot);
	}

	public static void DeregisterTrashBot(TrashBot trashBot)
	{
		instance._activeBots.Remove(trashBot);

		// Bots are topped up only while respawn is on; garbage top-ups below ignore that flag.
		if (instance._activeBots.Count < instance._minBotCount && instance.respawn)
		{
			var randomPipe = WadeUtils.Random(instance._pipes);

			if (randomPipe && randomPipe.gameObject.activeInHierarchy)
			{
				// Passing false makes the pipe launch a bot instead of garbage.
				randomPipe.Pump(false);
			}
		}
	}

	public static void RegisterGarbage(Garbage garbage)
	{
		instance._activeGarbages.Add(garbage);
	}

	public static void DeregisterGarbage(Garbage garbage)
	{
		instance._activeGarbages.Remove(garbage);

		if (instance._activeGarbages.Count < instance._minGarbageCount)
		{
			var randomPipe = WadeUtils.Random(instance._pipes);

			if (randomPipe && randomPipe.gameObject.activeInHierarchy)
			{
				randomPipe.Pump();
			}
		}
	}

	public static Garbage GetEatTarget(TrashBot owner)
	{
		// Shuffling first means repeated calls can return different garbage rather than always the
		// same first match.
		instance._activeGarbages.Shuffle();

		for (var i = 0; i < instance._activeGarbages.Count; i++)
		{
			if (!instance._activeGarbages[i].gameObject.activeInHierarchy)
			{
				// Inactive entries are pruned here, which can itself make a pipe pump.
				DeregisterGarbage(instance._activeGarbages[i]);
				continue;
			}

			var garbage = instance._activeGarbages[i];

			if (!garbage.used && !owner.IsLungeBlocked(garbage) && garbage.IsGrounded())
			{
				return instance._activeGarbages[i];
			}
		}

		return null;
	}

	#endregion
}
