using UnityEngine;

/// <summary>
/// A volume that gives the camera its own settings while the camera's focus is inside it (or
/// anywhere, when it has no collider). Zones register with the camera while enabled, and the one
/// enabled last wins when several contain the focus.
/// </summary>
public class CameraSettingsZone : EvreNix
{
	[SerializeField]
	protected CameraSettings _settings = new CameraSettings();

	public CameraSettings GetSettings()
	{
		return _settings;
	}

	protected virtual void OnEnable()
	{
		if (CameraManager.DoesExist())
		{
			CameraManager.RegisterZone(this);
		}
	}

	protected virtual void OnDisable()
	{
		if (CameraManager.DoesExist())
		{
			CameraManager.DeregisterZone(this);
		}
	}

	/// <summary>
	/// A zone with no collider covers everything.
	/// </summary>
	public bool Contains(Vector3 point)
	{
		Collider zoneCollider = collider;
		if (!zoneCollider)
		{
			return true;
		}

		return zoneCollider.bounds.Contains(point);
	}

	/// <summary>
	/// The focus this zone asks for: the default focus unless the settings' focus override is on,
	/// then the override value turned by the zone's rotation, added to the override origin.
	/// </summary>
	public Vector3 GetFocusPoint(Vector3 defaultFocus)
	{
		if (!_settings.overrideFocusPos.canUse)
		{
			return defaultFocus;
		}

		return GetOverrideOrigin() + transform.TransformDirection(_settings.overrideFocusPos.value);
	}

	/// <summary>
	/// The point the focus override is measured from; the world origin for a plain zone.
	/// </summary>
	protected virtual Vector3 GetOverrideOrigin()
	{
		return Vector3.zero;
	}
}
