using UnityEngine;

/// <summary>
/// Declares no members of its own; all behaviour comes from EvreNix.
/// </summary>
public class TildeTools : EvreNix
{
    
}
