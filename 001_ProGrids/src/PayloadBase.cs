/*
 * Base payload that spawns every listed spawner on Spawn and, on Cleanup, cleans each one up and
 * then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class PayloadBase : EvreNix
{
    [SerializeField]
    private List<GenericSpawner> _spawnsOnStart = new List<GenericSpawner>();
    public List<GenericSpawner> spawnsOnStart { get { return _spawnsOnStart; } }

    public virtual void Spawn()
    {
        foreach (GenericSpawner gS in _spawnsOnStart)
        {
            // Empty or destroyed entries are skipped.
            if(gS) { gS.Spawn(); }
        }
    }

    public virtual void Cleanup()
    {
        foreach(GenericSpawner gS in _spawnsOnStart)
        {
            if(gS) { gS.Cleanup(); }
        }

        Destroy(gameObject);
    }
}
