using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of running stat totals keyed by GameStats. Every change marks the set dirty, so the
/// platform can check achievements only when something moved and then mark it clean.
/// </summary>
[Serializable]
public class StatGroup
{
	private Dictionary<int, float> _stats = new Dictionary<int, float>();
	private bool _statsDirty;

	/// <summary>
	/// A readable copy of the totals ("Stat: value"), refreshed by UpdateStatView, for inspecting
	/// a save in the editor or a debugger.
	/// </summary>
	[SerializeField]
	private List<string> _statView = new List<string>();

	/// <summary>
	/// Adds the value to the stat's total; a stat never set starts at zero.
	/// </summary>
	public void UpdateStat(GameStats inStat, float inValue)
	{
		float current;
		_stats.TryGetValue((int)inStat, out current);
		_stats[(int)inStat] = current + inValue;
		_statsDirty = true;
	}

	public float GetStat(GameStats inStat)
	{
		float value;
		return _stats.TryGetValue((int)inStat, out value) ? value : 0f;
	}

	/// <summary>
	/// The live totals, keyed by the GameStats value as an int, as the save stores them.
	/// </summary>
	public Dictionary<int, float> GetStats()
	{
		return _stats;
	}

	public bool AreStatsDirty()
	{
		return _statsDirty;
	}

	public void MarkStatsClean()
	{
		_statsDirty = false;
	}

	public void UpdateStatView()
	{
		_statView.Clear();
		foreach (KeyValuePair<int, float> stat in _stats)
		{
			_statView.Add(string.Format("{0}: {1}", (GameStats)stat.Key, stat.Value));
		}
	}

	/// <summary>
	/// Drops every total. The set is marked dirty so the change is seen like any other.
	/// </summary>
	public void Clear()
	{
		_stats.Clear();
		_statsDirty = true;
	}
}
