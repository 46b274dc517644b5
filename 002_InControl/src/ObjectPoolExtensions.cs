using UnityEngine;

/// <summary>
/// ObjectPool's spawn and recycle calls, written on the prefab or the spawned object. Positions and
/// rotations are local to the parent; the parent is the pool when none is given, and the prefab's
/// own local position or rotation is used when none is given.
/// </summary>
public static class ObjectPoolExtensions
{
	public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		return ObjectPool.Spawn(prefab, parent, position, rotation);
	}

	public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position)
	{
		return ObjectPool.Spawn(prefab, parent, position, prefab.transform.localRotation);
	}

	public static GameObject Spawn(this GameObject prefab, Transform parent)
	{
		return ObjectPool.Spawn(prefab, parent, prefab.transform.localPosition, prefab.transform.localRotation);
	}

	public static GameObject Spawn(this GameObject prefab)
	{
		return ObjectPool.Spawn(prefab, null, prefab.transform.localPosition, prefab.transform.localRotation);
	}

	public static T Spawn<T>(this T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
	{
		return ObjectPool.Spawn(prefab.gameObject, parent, position, rotation).GetComponent<T>();
	}

	public static T Spawn<T>(this T prefab, Transform parent, Vector3 position) where T : Component
	{
		return Spawn(prefab, parent, position, prefab.transform.localRotation);
	}

	public static T Spawn<T>(this T prefab, Transform parent) where T : Component
	{
		return Spawn(prefab, parent, prefab.transform.localPosition, prefab.transform.localRotation);
	}

	public static T Spawn<T>(this T prefab) where T : Component
	{
		return Spawn(prefab, null, prefab.transform.localPosition, prefab.transform.localRotation);
	}

	public static void Recycle(this GameObject obj)
	{
		ObjectPool.Recycle(obj);
	}

	public static void Recycle<T>(this T obj) where T : Component
	{
		if (obj)
		{
			ObjectPool.Recycle(obj.gameObject);
		}
	}
}
