using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of prefabs for reuse. Spawning a prefab hands out a recycled copy when one is
/// waiting and instantiates a new one otherwise; recycling a copy switches it off and parks it
/// under the pool until the same prefab is spawned again. The pool's own transform is the parent
/// for spawned objects that are given no other.
/// </summary>
public class ObjectPool : AutoSingleton<ObjectPool>
{
	/// <summary>
	/// Recycled copies waiting for reuse, keyed by the instance id of their prefab.
	/// </summary>
	private readonly Dictionary<int, Stack<GameObject>> _pooledObjects = new Dictionary<int, Stack<GameObject>>();
	/// <summary>
	/// Copies handed out and not yet recycled, keyed by their own instance id.
	/// </summary>
	private readonly Dictionary<int, SpawnedObject> _spawnedObjects = new Dictionary<int, SpawnedObject>();
	private readonly List<int> _recycleAllBuffer = new List<int>();
	/// <summary>
	/// The frame of the last recycle and the copies recycled in it: a caller may still destroy a copy it has
	/// recycled before the frame ends (a race's pickup is recycled by the race and then destroys itself), so a copy
	/// is handed out again only from the frame after its recycle.
	/// </summary>
	private int _recycleFrame = -1;
	private readonly HashSet<int> _recycledThisFrame = new HashSet<int>();

	private struct SpawnedObject
	{
		public GameObject instance;
		public int prefabID;
	}

	/// <summary>
	/// Hands out a copy of prefab under parent (the pool when null) at the given local position and
	/// rotation, active as the prefab is: callers switch a prefab off first when the copy must not
	/// wake before they have set it up. A reused copy also gets the prefab's local scale back.
	/// </summary>
	public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 localPosition, Quaternion localRotation)
	{
		ObjectPool pool = instance;
		if (!parent)
		{
			parent = pool.transform;
		}

		int prefabID = prefab.GetInstanceID();
		GameObject spawned = pool.TakePooled(prefabID);
		if (spawned)
		{
			spawned.transform.SetParent(parent, false);
			spawned.transform.localScale = prefab.transform.localScale;
		}
		else
		{
			spawned = Instantiate(prefab, parent, false);
		}

		spawned.transform.localPosition = localPosition;
		spawned.transform.localRotation = localRotation;
		pool._spawnedObjects[spawned.GetInstanceID()] = new SpawnedObject { instance = spawned, prefabID = prefabID };
		spawned.SetActive(prefab.activeSelf);
		return spawned;
	}

	/// <summary>
	/// Switches a spawned copy off and keeps it for the next spawn of its prefab. An object the pool
	/// did not spawn is destroyed instead.
	/// </summary>
	public static void Recycle(GameObject obj)
	{
		if (!obj)
		{
			return;
		}

		ObjectPool pool = instance;
		SpawnedObject spawned;
		if (!pool._spawnedObjects.TryGetValue(obj.GetInstanceID(), out spawned))
		{
			Destroy(obj);
			return;
		}

		pool._spawnedObjects.Remove(obj.GetInstanceID());
		if (pool._recycleFrame != Time.frameCount)
		{
			pool._recycleFrame = Time.frameCount;
			pool._recycledThisFrame.Clear();
		}
		pool._recycledThisFrame.Add(obj.GetInstanceID());
		obj.SetActive(false);
		obj.transform.SetParent(pool.transform, false);

		Stack<GameObject> pooled;
		if (!pool._pooledObjects.TryGetValue(spawned.prefabID, out pooled))
		{
			pooled = new Stack<GameObject>();
			pool._pooledObjects.Add(spawned.prefabID, pooled);
		}
		pooled.Push(obj);
	}

	/// <summary>
	/// Recycles every copy that is spawned now.
	/// </summary>
	public static void RecycleAll()
	{
		ObjectPool pool = instance;
		pool._recycleAllBuffer.Clear();
		pool._recycleAllBuffer.AddRange(pool._spawnedObjects.Keys);

		for (int i = 0; i < pool._recycleAllBuffer.Count; i++)
		{
			int id = pool._recycleAllBuffer[i];
			GameObject obj = pool._spawnedObjects[id].instance;
			if (obj)
			{
				Recycle(obj);
			}
			else
			{
				// Destroyed while spawned (e.g. with its scene): only the record is dropped.
				pool._spawnedObjects.Remove(id);
			}
		}
		pool._recycleAllBuffer.Clear();
	}

	/// <summary>
	/// True when obj was handed out by the pool and has not been recycled since.
	/// </summary>
	public static bool IsSpawned(GameObject obj)
	{
		return obj && instance._spawnedObjects.ContainsKey(obj.GetInstanceID());
	}

	/// <summary>
	/// Copies destroyed while waiting (e.g. by another script) are dropped on the way; a copy recycled this frame
	/// stays waiting (a new copy is made instead).
	/// </summary>
	private GameObject TakePooled(int prefabID)
	{
		Stack<GameObject> pooled;
		if (_pooledObjects.TryGetValue(prefabID, out pooled))
		{
			while (pooled.Count > 0)
			{
				if (pooled.Peek() && _recycleFrame == Time.frameCount && _recycledThisFrame.Contains(pooled.Peek().GetInstanceID()))
				{
					return null;
				}
				GameObject obj = pooled.Pop();
				if (obj)
				{
					return obj;
				}
			}
		}

		return null;
	}
}
