using UnityEngine;

/// <summary>
/// Base for a component of which one live copy is expected in the loaded scenes. The copy is
/// reached through the static instance, from the class itself or as Singleton&lt;T&gt;.instance.
/// </summary>
public abstract class Singleton<T> : EvreNix where T : Singleton<T>
{
	private static T _instance;

	/// <summary>
	/// The registered copy. A copy registers itself in Awake; a subclass that declares its own
	/// Awake hides this one, so when nothing is registered yet, or the registered copy has been
	/// destroyed, the loaded scenes are searched. Null when no copy exists.
	/// </summary>
	public static T instance
	{
		get
		{
			if (!_instance)
			{
				_instance = FindObjectOfType<T>();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Same as instance.
	/// </summary>
	public static T Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// True while a live copy exists. Never creates one.
	/// </summary>
	public static bool DoesExist()
	{
		return instance;
	}

	/// <summary>
	/// Registers this copy, unless another live copy was registered first.
	/// </summary>
	protected virtual void Awake()
	{
		if (!IsInstance())
		{
			Debug.LogWarning($"A second {typeof(T).Name} was loaded; the first one stays the instance.", this);
		}
	}

	/// <summary>
	/// Overrides must call the base method, or a destroyed copy stays registered until the next
	/// lookup finds it gone.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Claims the instance slot for this copy when it is free, and reports whether this copy holds
	/// it. A copy that finds another live copy registered gets false.
	/// </summary>
	protected bool IsInstance()
	{
		if (!_instance)
		{
			_instance = (T)this;
		}

		return _instance == this;
	}
}
