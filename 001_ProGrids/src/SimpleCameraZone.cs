using UnityEngine;

/// <summary>
/// A camera zone for set shots (the trailer scenes): while its focus override is on, the camera
/// focuses on overrideTarget (plus the override offset), or on the offset alone when there is no
/// target.
/// </summary>
public class SimpleCameraZone : CameraSettingsZone
{
	public Transform overrideTarget;

	protected override Vector3 GetOverrideOrigin()
	{
		return overrideTarget ? overrideTarget.position : Vector3.zero;
	}
}
