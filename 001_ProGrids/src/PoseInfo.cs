using UnityEngine;

/// <summary>
/// A saved world pose. The overworld keeps one per player so a player coming back from a level
/// reappears where it left instead of at the entrance spawn points.
/// </summary>
public struct PoseInfo
{
	public Vector3 position;
	public Quaternion rotation;

	public PoseInfo(Vector3 inPosition, Quaternion inRotation)
	{
		position = inPosition;
		rotation = inRotation;
	}
}
