/*
 * Destroys its own GameObject immediately when it awakes.
 */
using UnityEngine;

public class Workbench : AutoSingleton<Workbench>
{
    void Awake()
    {
        DestroyImmediate( gameObject );
    }
}
