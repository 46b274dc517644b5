using UnityEngine;

/// <summary>
/// A Singleton that is never missing: asking for the instance when no copy is loaded creates one
/// on a new GameObject named after the class. The registered copy is kept across scene loads
/// (GameLoader destroys the UIManager's object by hand when it restarts the game).
/// </summary>
public abstract class AutoSingleton<T> : Singleton<T> where T : AutoSingleton<T>
{
	/// <summary>
	/// The loaded copy, or a new one when none exists. A created copy belongs to no scene and is
	/// kept across scene loads, since nothing else owns it.
	/// </summary>
	public static new T instance
	{
		get
		{
			T existing = Singleton<T>.instance;
			if (existing)
			{
				return existing;
			}

			GameObject go = new GameObject(typeof(T).Name);
			DontDestroyOnLoad(go);
			T created = go.AddComponent<T>();
			// A subclass with its own Awake does not register itself, so the new copy claims the
			// slot here.
			created.IsInstance();
			return created;
		}
	}

	/// <summary>
	/// Registers this copy and keeps its object across scene loads. A subclass with its own Awake
	/// hides this one and stays in its scene.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (IsInstance())
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
