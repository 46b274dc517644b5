/*
 * Carries an integer settlerIndex that is hidden from the Inspector.
 */
using UnityEngine;

public class PhysicsSettler : EvreNix {
	[HideInInspector] public int settlerIndex = 0;
}
