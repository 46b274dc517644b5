using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The adventure's named progress values (bool, int or float), such as "HasFinishedTutorial" or
/// "GymHitTargets". Quest tasks listen to the keys they wait on and are told each time one changes.
/// Keys containing "Today" are dropped at the start of each quest day. Saved with the adventure.
/// </summary>
[Serializable]
public class ProgressKVP : ISaveable
{
	private Dictionary<string, object> _values = new Dictionary<string, object>();
	private Dictionary<string, Action> _listeners = new Dictionary<string, Action>();

	public bool HasKey(string key)
	{
		return _values.ContainsKey(key);
	}

	/// <summary>
	/// A missing key reads as false; numbers read as true when not zero.
	/// </summary>
	public bool GetBool(string key)
	{
		object value;
		if (!_values.TryGetValue(key, out value))
		{
			return false;
		}

		if (value is bool)
		{
			return (bool)value;
		}

		return Convert.ToSingle(value, CultureInfo.InvariantCulture) != 0f;
	}

	/// <summary>
	/// A missing key reads as 0; true reads as 1 and floats are cut to whole numbers.
	/// </summary>
	public int GetInt(string key)
	{
		int value;
		TryGetInt(key, out value);
		return value;
	}

	public bool TryGetInt(string key, out int result)
	{
		object value;
		if (!_values.TryGetValue(key, out value))
		{
			result = 0;
			return false;
		}

		result = value is bool ? ((bool)value ? 1 : 0) : (int)Convert.ToSingle(value, CultureInfo.InvariantCulture);
		return true;
	}

	/// <summary>
	/// A missing key reads as 0; true reads as 1.
	/// </summary>
	public float GetFloat(string key)
	{
		object value;
		if (!_values.TryGetValue(key, out value))
		{
			return 0f;
		}

		return value is bool ? ((bool)value ? 1f : 0f) : Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	public void Set(string key, bool value)
	{
		SetValue(key, value);
	}

	public void Set(string key, int value)
	{
		SetValue(key, value);
	}

	/// <summary>
	/// Adds to an int key; a missing key counts from 0.
	/// </summary>
	public void SetRelative(string key, int delta)
	{
		SetValue(key, GetInt(key) + delta);
	}

	/// <summary>
	/// Gives the key the condition's default if it has no value yet, then tells the key's
	/// listeners, so a task that just started listening shows the current value at once.
	/// </summary>
	public void SetConditionDefault(ProgressCondition condition)
	{
		if (condition == null)
		{
			return;
		}

		string key = condition.GetSaveKey();
		if (!HasKey(key))
		{
			_values[key] = condition.GetDefaultValue();
		}

		NotifyListeners(key);
	}

	/// <summary>
	/// Compares the key's value, or the condition's default while the key is unset, with the
	/// condition's value.
	/// </summary>
	public bool IsMet(ProgressCondition condition)
	{
		if (condition == null)
		{
			return true;
		}

		string key = condition.GetSaveKey();
		bool hasKey = HasKey(key);
		switch (condition.GetDataType())
		{
			case CompareDataType.Int:
			{
				int value = hasKey ? GetInt(key) : (int)condition.GetDefaultValue();
				return value.CompareTo(condition.GetCompareType(), (int)condition.GetCompareValue());
			}
			case CompareDataType.Float:
			{
				float value = hasKey ? GetFloat(key) : (float)condition.GetDefaultValue();
				return value.CompareTo(condition.GetCompareType(), (float)condition.GetCompareValue());
			}
			default:
			{
				bool value = hasKey ? GetBool(key) : (bool)condition.GetDefaultValue();
				return value.CompareTo(condition.GetCompareType(), (bool)condition.GetCompareValue());
			}
		}
	}

	public void AddListener(string key, Action callback)
	{
		Action listeners;
		_listeners.TryGetValue(key, out listeners);
		_listeners[key] = listeners + callback;
	}

	public void RemoveListener(string key, Action callback)
	{
		Action listeners;
		if (_listeners.TryGetValue(key, out listeners))
		{
			listeners -= callback;
			if (listeners == null)
			{
				_listeners.Remove(key);
			}
			else
			{
				_listeners[key] = listeners;
			}
		}
	}

	/// <summary>
	/// Drops every value. Listeners stay and are told their keys changed.
	/// </summary>
	public void Clear()
	{
		List<string> keys = new List<string>(_values.Keys);
		_values.Clear();
		for (int i = 0; i < keys.Count; i++)
		{
			NotifyListeners(keys[i]);
		}
	}

	/// <summary>
	/// Drops every value whose key contains the token, e.g. "Today" for the per-day keys.
	/// </summary>
	public void ClearKeysWithToken(string token)
	{
		List<string> keys = new List<string>(_values.Keys);
		for (int i = 0; i < keys.Count; i++)
		{
			if (keys[i].Contains(token))
			{
				_values.Remove(keys[i]);
				NotifyListeners(keys[i]);
			}
		}
	}

	public void Save(JSONNode node)
	{
		int index = 0;
		foreach (KeyValuePair<string, object> kvp in _values)
		{
			node["Adventure"]["Progress"][index]["Key"] = kvp.Key;
			node["Adventure"]["Progress"][index]["Type"] = GetDataType(kvp.Value).ToString();
			node["Adventure"]["Progress"][index++]["Value"] = Convert.ToString(kvp.Value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Replaces the values with the saved ones; entries of an unknown type are skipped.
	/// </summary>
	public void Load(JSONNode node)
	{
		_values.Clear();
		JSONNode progressNode = node["Adventure"]["Progress"];
		for (int i = 0; i < progressNode.Count; i++)
		{
			string key = progressNode[i]["Key"];
			string type = progressNode[i]["Type"];
			string value = progressNode[i]["Value"];
			if (string.IsNullOrEmpty(key) || !Enum.IsDefined(typeof(CompareDataType), type ?? string.Empty))
			{
				continue;
			}

			switch ((CompareDataType)Enum.Parse(typeof(CompareDataType), type))
			{
				case CompareDataType.Bool:
					bool boolValue;
					bool.TryParse(value, out boolValue);
					_values[key] = boolValue;
					break;
				case CompareDataType.Int:
					int intValue;
					int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue);
					_values[key] = intValue;
					break;
				case CompareDataType.Float:
					float floatValue;
					float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue);
					_values[key] = floatValue;
					break;
			}
		}

		List<string> listenedKeys = new List<string>(_listeners.Keys);
		for (int i = 0; i < listenedKeys.Count; i++)
		{
			NotifyListeners(listenedKeys[i]);
		}
	}

	public void Log()
	{
		StringBuilder log = new StringBuilder("Progress (" + _values.Count + "):");
		foreach (KeyValuePair<string, object> kvp in _values)
		{
			log.Append("\n").Append(kvp.Key).Append(" = ").Append(Convert.ToString(kvp.Value, CultureInfo.InvariantCulture));
		}
		Debug.Log(log.ToString());
	}

	private void SetValue(string key, object value)
	{
		_values[key] = value;
		NotifyListeners(key);
	}

	private void NotifyListeners(string key)
	{
		Action listeners;
		if (_listeners.TryGetValue(key, out listeners) && listeners != null)
		{
			listeners();
		}
	}

	private static CompareDataType GetDataType(object value)
	{
		if (value is int)
		{
			return CompareDataType.Int;
		}

		if (value is float)
		{
			return CompareDataType.Float;
		}

		return CompareDataType.Bool;
	}
}
