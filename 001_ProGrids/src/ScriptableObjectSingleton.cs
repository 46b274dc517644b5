/*
 * Lazily fetches one asset of type T from GameManager; a null result isn't cached, so later
 * accesses ask again.
 */
using UnityEngine;

public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObjectSingleton<T> {
	private static T _instance = null;
	public static T instance {
		get {
			if (!_hasInstance) {
				_instance = GameManager.GetScriptableObjectSingleton<T>();
				_hasInstance = _instance != null;
			}
			return _instance;
		}
	}
    private static bool _hasInstance = false;
}
