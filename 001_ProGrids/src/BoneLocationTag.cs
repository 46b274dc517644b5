using UnityEngine;

/// <summary>
/// Marks a bone of a character rig (head, hand, mouth …) so hats, emotes, widgets and effects can
/// find it with BoneLocationUtils.GetBoneTagInChildren.
/// </summary>
public class BoneLocationTag : EvreNix
{
	/// <summary>
	/// Which bone this transform stands for.
	/// </summary>
	public BoneLocation boneLocation = BoneLocation.None;
}
