using UnityEngine;

/// <summary>
/// Camera settings kept on a payload prefab's root; GameStatePlayMode copies them into the camera
/// when the arena loads.
/// </summary>
public class CameraSettingsData : MonoBehaviour
{
	public CameraSettings settings = new CameraSettings();
}
