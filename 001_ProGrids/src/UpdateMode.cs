/*
 * A serializable choice of whether something runs in Unity's Update or FixedUpdate loop.
 */
using System;

[Serializable]
public enum UpdateMode
{
	Update,
	FixedUpdate
}
