using System;
using UnityEngine;

/// <summary>
/// How the camera frames its focus: field of view, the yaw it looks from (lookAngle), the pitch
/// it looks down at, its distance from the focus and how quickly it follows. Copied rather than
/// shared wherever a caller wants to change values (see the copy constructor).
/// </summary>
[Serializable]
public class CameraSettings
{
	/// <summary>
	/// An optional focus position. When canUse is set, the camera focuses on this instead of the
	/// average of its targets; value is an offset turned by the owner's rotation (see
	/// CameraSettingsZone.GetFocusPoint).
	/// </summary>
	[Serializable]
	public class FocusOverride
	{
		public bool canUse = false;
		public Vector3 value = Vector3.zero;
	}

	/// <summary>
	/// Close, low framing for conversations. DialogueData copies it, so changing a copy leaves
	/// this preset alone.
	/// </summary>
	public static readonly CameraSettings dialogue = new CameraSettings
	{
		fieldOfView = 35f,
		pitchAngle = 20f,
		distance = 7f,
		followSpeed = 3f,
	};

	public float fieldOfView = 40f;
	/// <summary>
	/// Yaw in degrees around world up; 0 looks along world forward.
	/// </summary>
	public float lookAngle = 0f;
	/// <summary>
	/// Degrees the camera looks down at the focus.
	/// </summary>
	[Range(0f, 89f)]
	public float pitchAngle = 50f;
	public float distance = 18f;
	/// <summary>
	/// Fraction of the remaining way covered per second (scaled by delta time); 0 or less snaps.
	/// </summary>
	public float followSpeed = 4f;
	public FocusOverride overrideFocusPos = new FocusOverride();

	public CameraSettings()
	{
	}

	public CameraSettings(CameraSettings copy)
	{
		fieldOfView = copy.fieldOfView;
		lookAngle = copy.lookAngle;
		pitchAngle = copy.pitchAngle;
		distance = copy.distance;
		followSpeed = copy.followSpeed;
		overrideFocusPos = new FocusOverride
		{
			canUse = copy.overrideFocusPos.canUse,
			value = copy.overrideFocusPos.value,
		};
	}

	/// <summary>
	/// Where the camera sits for a focus point, with the yaw given (or lookAngle).
	/// </summary>
	public Vector3 GetCameraPosition(Vector3 focus, float yaw)
	{
		return focus + Quaternion.Euler(pitchAngle, yaw, 0f) * (Vector3.back * distance);
	}

	/// <summary>
	/// The rotation that looks from the camera position at the focus for the same yaw.
	/// </summary>
	public Quaternion GetCameraRotation(float yaw)
	{
		return Quaternion.Euler(pitchAngle, yaw, 0f);
	}
}
