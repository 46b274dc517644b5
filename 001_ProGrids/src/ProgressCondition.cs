using System;
using UnityEngine;

/// <summary>
/// A test on one adventure progress key, e.g. "GymHitTargets >= 2" or "AdventureVisitGym == true".
/// Quest tasks wait on it and quest start triggers require it. The default is the value the key
/// takes until something sets it.
/// </summary>
[Serializable]
public class ProgressCondition
{
	[SerializeField]
	private string _saveKey = string.Empty;
	[SerializeField]
	private CompareType _compareType = CompareType.Equal;
	[SerializeField]
	private CompareDataType _dataType = CompareDataType.Bool;

	[SerializeField]
	private bool _boolValue;
	[SerializeField]
	private int _intValue;
	[SerializeField]
	private float _floatValue;

	[SerializeField]
	private bool _boolDefault;
	[SerializeField]
	private int _intDefault;
	[SerializeField]
	private float _floatDefault;

	public ProgressCondition(string saveKey, CompareType compareType, bool compareValue, bool defaultValue = false)
	{
		_saveKey = saveKey;
		_compareType = compareType;
		_dataType = CompareDataType.Bool;
		_boolValue = compareValue;
		_boolDefault = defaultValue;
	}

	public ProgressCondition(string saveKey, CompareType compareType, int compareValue, int defaultValue = 0)
	{
		_saveKey = saveKey;
		_compareType = compareType;
		_dataType = CompareDataType.Int;
		_intValue = compareValue;
		_intDefault = defaultValue;
	}

	public string GetSaveKey()
	{
		return _saveKey;
	}

	public CompareType GetCompareType()
	{
		return _compareType;
	}

	public CompareDataType GetDataType()
	{
		return _dataType;
	}

	/// <summary>
	/// The value compared against, boxed in the condition's data type.
	/// </summary>
	public object GetCompareValue()
	{
		switch (_dataType)
		{
			case CompareDataType.Int:
				return _intValue;
			case CompareDataType.Float:
				return _floatValue;
			default:
				return _boolValue;
		}
	}

	/// <summary>
	/// The value the key holds before anything sets it, boxed in the condition's data type.
	/// </summary>
	public object GetDefaultValue()
	{
		switch (_dataType)
		{
			case CompareDataType.Int:
				return _intDefault;
			case CompareDataType.Float:
				return _floatDefault;
			default:
				return _boolDefault;
		}
	}
}
