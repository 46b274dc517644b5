using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Maps each physics state's concrete type to its component, so lookups need no repeated hierarchy
/// search.
/// </summary>
public class StateCache : EvreNix
{
    private void Awake()
    {
        CacheStates();
    }

    /// <summary>
    /// This will cache all physics states in children.
    /// This includes disabled gameobjects.
    /// </summary>
    private void CacheStates()
    {
        // The flag makes the scan run once, and GetState may trigger it before Awake has run.
        if(!_statesCached)
        {
            PhysicsStateBase[] statesInChildren = base.GetComponentsInChildren<PhysicsStateBase>(true);
            for(int i = 0; i < statesInChildren.Length; i++)
            {
                // Dictionary.Add throws if two children share a concrete type, so each state type
                // may appear only once.
                _physicsStateCache.Add(statesInChildren[i].GetType(), statesInChildren[i]);
            }

            _statesCached = true;
        }
    }

    /// <summary>
    /// Get the physics state of type T from cache.
    /// </summary>
    public T GetState<T>() where T : PhysicsStateBase
    {
        CacheStates();
        // Matches the exact type only, so asking for a base class returns null even when a
        // subclass is cached.
        if(_physicsStateCache.ContainsKey(typeof(T)))
        {
            return (T)_physicsStateCache[typeof(T)];
        }

        return default;
    }

    /// <summary>
    /// Stores all cached physics states by type.
    /// </summary>
    private Dictionary<Type, PhysicsStateBase> _physicsStateCache = new Dictionary<Type, PhysicsStateBase>();
    /// <summary>
    /// Have we cached our states.
    /// </summary>
    private bool _statesCached = false;
}
