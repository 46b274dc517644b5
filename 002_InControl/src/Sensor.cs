using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks the T components that enter and leave this object's trigger, firing callbacks on both.
/// The trigger-message counterpart of OverlapSensor. A T is found from the collider's attached
/// rigidbody (on it or its children) or, for a collider without one, on the collider or its
/// parents; each lookup, a miss included, is cached by the rigidbody's or collider's instance id.
/// </summary>
public class Sensor<T> : EvreNix where T : Component
{
	/// <summary>
	/// What is sensed now. Subclasses may hold an entry more than once (e.g. once per overlapping
	/// collider).
	/// </summary>
	protected List<T> _sensedTs = new List<T>();
	/// <summary>
	/// Lookup cache: rigidbody or collider instance id to the T found there, or null.
	/// </summary>
	protected Dictionary<int, T> _idToSensedMap = new Dictionary<int, T>();

	public Action<T> SensedCallback = (T t) => { };
	public Action<T> UnsensedCallback = (T t) => { };

	/// <summary>
	/// Drops destroyed or inactive entries first, since they send no trigger exit.
	/// </summary>
	public List<T> GetSensed()
	{
		for (int i = 0; i < _sensedTs.Count; i++)
		{
			if (_sensedTs[i] == null || !_sensedTs[i].gameObject.activeInHierarchy)
			{
				_sensedTs.RemoveAt(i--);
			}
		}

		return _sensedTs;
	}

	/// <summary>
	/// Releases everything sensed, firing UnsensedCallback once for each distinct entry, and
	/// forgets the lookup cache.
	/// </summary>
	public void Clear()
	{
		for (int i = _sensedTs.Count - 1; i >= 0; i--)
		{
			T t = _sensedTs[i];
			_sensedTs.RemoveAt(i);
			if (!_sensedTs.Contains(t))
			{
				UnsensedCallback(t);
			}
		}
		_idToSensedMap.Clear();
	}

	protected virtual void OnTriggerEnter(Collider collider)
	{
		Component source = GetSource(collider);
		int id = source.GetInstanceID();

		T t;
		if (!_idToSensedMap.TryGetValue(id, out t))
		{
			t = source is Rigidbody ? source.GetComponentInChildren<T>() : source.GetComponentInParent<T>();
			_idToSensedMap.Add(id, t);
		}

		if (t && !_sensedTs.Contains(t))
		{
			_sensedTs.Add(t);
			SensedCallback(t);
		}
	}

	/// <summary>
	/// Any collider of a body leaving releases the body's T, even if other colliders of it still
	/// overlap.
	/// </summary>
	protected virtual void OnTriggerExit(Collider collider)
	{
		T t;
		if (_idToSensedMap.TryGetValue(GetSource(collider).GetInstanceID(), out t) && t && _sensedTs.Remove(t))
		{
			UnsensedCallback(t);
		}
	}

	/// <summary>
	/// A disabled trigger gets no exit messages, so everything is released.
	/// </summary>
	protected virtual void OnDisable()
	{
		Clear();
	}

	private static Component GetSource(Collider collider)
	{
		Rigidbody attachedRigidbody = collider.attachedRigidbody;
		return attachedRigidbody ? (Component)attachedRigidbody : collider;
	}
}
