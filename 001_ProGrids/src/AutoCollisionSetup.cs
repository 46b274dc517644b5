/*
 * An empty component that runs in edit mode and adds no members to EvreNix.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoCollisionSetup : EvreNix
{
}
