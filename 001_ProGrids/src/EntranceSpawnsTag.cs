using UnityEngine;

/// <summary>
/// A set of spawn points at an overworld entrance. Players coming back from a level appear at the
/// set whose level matches the one they left.
/// </summary>
public class EntranceSpawnsTag : TagBase
{
	[SerializeField]
	private GameScenes _level = GameScenes.None;

	/// <summary>
	/// One point per player slot. Left empty, the direct children are used in order.
	/// </summary>
	[SerializeField]
	private Transform[] _spawnPoints = new Transform[0];

	public GameScenes GetLevel()
	{
		return _level;
	}

	public Transform[] GetSpawnPoints()
	{
		if (_spawnPoints == null || _spawnPoints.Length == 0)
		{
			_spawnPoints = new Transform[transform.childCount];
			for (int i = 0; i < _spawnPoints.Length; i++)
			{
				_spawnPoints[i] = transform.GetChild(i);
			}
		}

		return _spawnPoints;
	}
}
