using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// The game camera. Each frame it looks at its focus point, the weighted average of its follow
/// targets, from where its settings put it (pitch, yaw and distance), easing there at the
/// settings' follow speed. The settings used are, in order: the override settings, the settings of
/// the camera zone the focus is in, and its own cameraSettings. While enableLens is false it leaves
/// its transform to others. It also fades registered faders that stand between it and its targets.
/// </summary>
public class CameraManager : Singleton<CameraManager>
{
	/// <summary>
	/// The base settings; play modes replace them with their arena's.
	/// </summary>
	public CameraSettings cameraSettings = new CameraSettings();

	/// <summary>
	/// The camera follows its targets only while every request is true.
	/// </summary>
	public LensManager<bool> enableLens = new LensManager<bool>(requests => LensUtils.AllTrue(requests, true));

	[SerializeField]
	private Camera _uiVFXCam;
	[SerializeField]
	private PostProcessingBehaviour _postProcessing;
	[SerializeField]
	private UIBlur _uiBlur;
	[SerializeField]
	private HistoryRender _historyRender;
	[SerializeField]
	private SpawnPoint _spawnPoint;
	[SerializeField]
	private float _defaultTargetWeight = 1f;
	[SerializeField]
	private float _debugMoveSpeed = 12f;

	private CameraSettings _defaultSettings;
	private CameraSettings _overrideSettings;
	private float? _overrideLookAngle;

	private List<CameraTarget> _followTargets = new List<CameraTarget>();
	private Dictionary<CameraTarget, Actor> _targetToActorMap = new Dictionary<CameraTarget, Actor>();
	private bool _followSinglePlayer;

	private List<CameraSettingsZone> _zones = new List<CameraSettingsZone>();

	private List<CameraFader> _faders = new List<CameraFader>();
	private List<CameraFader> _fadedFaders = new List<CameraFader>();
	private List<CameraFader> _blockingFaders = new List<CameraFader>();
	private RaycastHit[] _fadeHits = new RaycastHit[16];

	private Vector3 _focusPoint;
	private bool _hasFocusPoint;
	private bool _debugMode;

	protected override void Awake()
	{
		base.Awake();

		_defaultSettings = new CameraSettings(cameraSettings);

		if (!_postProcessing)
		{
			_postProcessing = GetComponentInChildren<PostProcessingBehaviour>(true);
		}
		if (!_uiBlur)
		{
			_uiBlur = GetComponentInChildren<UIBlur>(true);
		}
		if (!_historyRender)
		{
			_historyRender = GetComponentInChildren<HistoryRender>(true);
		}
		if (!_spawnPoint)
		{
			_spawnPoint = GetComponentInChildren<SpawnPoint>(true);
		}
		if (!_uiVFXCam)
		{
			// The UI effects camera is the child camera that is neither the main camera nor one of
			// the effect cameras.
			Camera[] cameras = GetComponentsInChildren<Camera>(true);
			for (int i = 0; i < cameras.Length; i++)
			{
				if (cameras[i] != camera && !cameras[i].GetComponent<HistoryRender>() && !cameras[i].GetComponent<UIBlur>())
				{
					_uiVFXCam = cameras[i];
					break;
				}
			}
		}

		if (camera)
		{
			camera.fieldOfView = cameraSettings.fieldOfView;
		}
	}

	private void LateUpdate()
	{
		if (!enableLens)
		{
			return;
		}

		if (_debugMode)
		{
			UpdateDebugCamera();
			return;
		}

		CameraSettings settings;
		Vector3 focus = ComputeFocusPoint(out settings);
		MoveTowards(settings, focus, false);
		UpdateFaders(focus);
	}

	#region Placement
	/// <summary>
	/// Eases (or snaps) the camera to the pose its settings give for the focus.
	/// </summary>
	private void MoveTowards(CameraSettings settings, Vector3 focus, bool snap)
	{
		float yaw = _overrideLookAngle ?? settings.lookAngle;
		Vector3 targetPos = settings.GetCameraPosition(focus, yaw);
		Quaternion targetRot = settings.GetCameraRotation(yaw);

		// Exponential easing: followSpeed 4 covers about 98% of the way in one second whatever the
		// frame rate.
		float alpha = (snap || settings.followSpeed <= 0f) ? 1f : 1f - Mathf.Exp(-settings.followSpeed * Time.deltaTime);

		transform.position = Vector3.Lerp(transform.position, targetPos, alpha);
		transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, alpha);
		if (camera)
		{
			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, settings.fieldOfView, alpha);
		}
	}

	/// <summary>
	/// Puts the camera straight at its pose for the current targets and settings.
	/// </summary>
	public static void SnapToTarget()
	{
		if (!instance.enableLens)
		{
			return;
		}

		CameraSettings settings;
		Vector3 focus = instance.ComputeFocusPoint(out settings);
		instance.MoveTowards(settings, focus, true);
	}

	/// <summary>
	/// Works out the focus point and the settings in use. With no targets the focus stays where it
	/// was last, or in front of the camera at the settings' distance before there was one.
	/// </summary>
	private Vector3 ComputeFocusPoint(out CameraSettings settings)
	{
		Vector3 weightedSum = Vector3.zero;
		float totalWeight = 0f;
		Player leadPlayer = (_followSinglePlayer && PlayerManager.DoesExist()) ? PlayerManager.GetLeadPlayer() : null;

		for (int i = _followTargets.Count - 1; i >= 0; i--)
		{
			// Targets whose transform was destroyed drop out.
			if (_followTargets[i] == null || !_followTargets[i].target)
			{
				RemoveFollowTarget(_followTargets[i]);
			}
		}

		for (int i = 0; i < _followTargets.Count; i++)
		{
			CameraTarget target = _followTargets[i];
			if (!target.target.gameObject.activeInHierarchy)
			{
				continue;
			}

			// Following a single player leaves out every other player; other targets still count.
			Actor actor;
			if (leadPlayer && _targetToActorMap.TryGetValue(target, out actor) && actor is Player && actor != leadPlayer)
			{
				continue;
			}

			weightedSum += target.GetWeightedOffsetPos();
			totalWeight += target.relativeWeight;
		}

		Vector3 focus;
		if (totalWeight > 0f)
		{
			focus = weightedSum / totalWeight;
		}
		else if (_hasFocusPoint)
		{
			focus = _focusPoint;
		}
		else
		{
			focus = transform.position + transform.forward * cameraSettings.distance;
		}

		if (_overrideSettings != null)
		{
			settings = _overrideSettings;
			if (settings.overrideFocusPos.canUse)
			{
				focus = settings.overrideFocusPos.value;
			}
		}
		else
		{
			CameraSettingsZone zone = GetZone(focus);
			if (zone)
			{
				settings = zone.GetSettings();
				focus = zone.GetFocusPoint(focus);
			}
			else
			{
				settings = cameraSettings;
			}
		}

		_focusPoint = focus;
		_hasFocusPoint = true;
		return focus;
	}

	public static Vector3 GetFocusPoint()
	{
		CameraSettings settings;
		return instance.ComputeFocusPoint(out settings);
	}

	/// <summary>
	/// True when the point is behind the camera or outside its view.
	/// </summary>
	public static bool IsOffscreen(Vector3 position)
	{
		Vector3 viewportPoint = instance.camera.WorldToViewportPoint(position);
		return viewportPoint.z < 0f ||
			viewportPoint.x < 0f || viewportPoint.x > 1f ||
			viewportPoint.y < 0f || viewportPoint.y > 1f;
	}
	#endregion // Placement

	#region Follow Targets
	/// <summary>
	/// Follows the transform with no offset.
	/// </summary>
	public static CameraTarget RegisterFollowTarget(Transform target, float weight)
	{
		return RegisterFollowTarget(target, Vector3.zero, weight);
	}

	/// <summary>
	/// Follows the transform at the offset; a weight below 0 takes the default weight. The focus is
	/// the weight-averaged position of all targets.
	/// </summary>
	public static CameraTarget RegisterFollowTarget(Transform target, Vector3 offset, float weight = -1f)
	{
		CameraTarget cameraTarget = new CameraTarget(target, weight < 0f ? instance._defaultTargetWeight : weight, offset);
		instance._followTargets.Add(cameraTarget);
		return cameraTarget;
	}

	/// <summary>
	/// Removes every target following the transform, actors' included.
	/// </summary>
	public static void DeregisterFollowTarget(Transform target)
	{
		List<CameraTarget> followTargets = instance._followTargets;
		for (int i = followTargets.Count - 1; i >= 0; i--)
		{
			if (followTargets[i] == null || followTargets[i].target == target)
			{
				RemoveFollowTarget(followTargets[i]);
			}
		}
	}

	/// <summary>
	/// Removes one registration, leaving others of the same transform.
	/// </summary>
	public static void RemoveFollowTarget(CameraTarget cameraTarget)
	{
		instance._followTargets.Remove(cameraTarget);
		if (cameraTarget != null)
		{
			instance._targetToActorMap.Remove(cameraTarget);
		}
	}

	/// <summary>
	/// Follows the actor with the given weight; registering it again only changes the weight.
	/// </summary>
	public static void RegisterFollowActor(Actor actor, float weight)
	{
		foreach (KeyValuePair<CameraTarget, Actor> kvp in instance._targetToActorMap)
		{
			if (kvp.Value == actor)
			{
				kvp.Key.relativeWeight = weight;
				return;
			}
		}

		CameraTarget cameraTarget = new CameraTarget(actor.transform, weight, Vector3.zero);
		instance._followTargets.Add(cameraTarget);
		instance._targetToActorMap.Add(cameraTarget, actor);
	}

	public static void DeregisterFollowActor(Actor actor)
	{
		CameraTarget actorTarget = null;
		foreach (KeyValuePair<CameraTarget, Actor> kvp in instance._targetToActorMap)
		{
			if (kvp.Value == actor)
			{
				actorTarget = kvp.Key;
				break;
			}
		}

		if (actorTarget != null)
		{
			RemoveFollowTarget(actorTarget);
		}
	}

	/// <summary>
	/// Drops every target and goes back to following all players.
	/// </summary>
	public static void ClearFollowTargets()
	{
		instance._followTargets.Clear();
		instance._targetToActorMap.Clear();
		instance._followSinglePlayer = false;
	}

	/// <summary>
	/// From now on (until ClearFollowTargets) only the lead player counts among the followed
	/// players; targets that are not players still count.
	/// </summary>
	public static void FollowSinglePlayer()
	{
		instance._followSinglePlayer = true;
	}
	#endregion // Follow Targets

	#region Settings
	/// <summary>
	/// Uses these settings instead of the zone's or the base ones until called with null. The look
	/// angle, when given, replaces the settings' yaw.
	/// </summary>
	public static void SetOverrideSettings(CameraSettings settings, float? lookAngle = null)
	{
		instance._overrideSettings = settings;
		instance._overrideLookAngle = lookAngle;
	}

	public static CameraSettings GetOverrideSettings()
	{
		return instance._overrideSettings;
	}

	public static float? GetOverrideLookAngle()
	{
		return instance._overrideLookAngle;
	}

	/// <summary>
	/// Drops the override and puts the base settings back to those the camera started with.
	/// </summary>
	public static void ClearSettings()
	{
		instance._overrideSettings = null;
		instance._overrideLookAngle = null;
		instance.cameraSettings = new CameraSettings(instance._defaultSettings);
	}

	public static void ResetFOV()
	{
		instance.cameraSettings.fieldOfView = instance._defaultSettings.fieldOfView;
		if (instance.camera)
		{
			instance.camera.fieldOfView = instance._defaultSettings.fieldOfView;
		}
	}
	#endregion // Settings

	#region Zones
	public static void RegisterZone(CameraSettingsZone zone)
	{
		if (!instance._zones.Contains(zone))
		{
			instance._zones.Add(zone);
		}
	}

	public static void DeregisterZone(CameraSettingsZone zone)
	{
		instance._zones.Remove(zone);
	}

	/// <summary>
	/// The zone enabled last of those that contain the point, or null.
	/// </summary>
	private CameraSettingsZone GetZone(Vector3 point)
	{
		_zones.RemoveAll(zone => !zone);
		for (int i = _zones.Count - 1; i >= 0; i--)
		{
			if (_zones[i].isActiveAndEnabled && _zones[i].Contains(point))
			{
				return _zones[i];
			}
		}

		return null;
	}
	#endregion // Zones

	#region Faders
	public static void RegisterFader(CameraFader fader)
	{
		if (!instance._faders.Contains(fader))
		{
			instance._faders.Add(fader);
		}
	}

	public static void DeregisterFader(CameraFader fader)
	{
		instance._faders.Remove(fader);
		instance._fadedFaders.Remove(fader);
	}

	/// <summary>
	/// Shows every faded fader again at once.
	/// </summary>
	public static void ResetFaders()
	{
		List<CameraFader> fadedFaders = instance._fadedFaders;
		for (int i = 0; i < fadedFaders.Count; i++)
		{
			if (fadedFaders[i] && fadedFaders[i].isActiveAndEnabled)
			{
				fadedFaders[i].SetInvisible(false, true);
			}
		}
		fadedFaders.Clear();
	}

	/// <summary>
	/// Fades out the registered faders hit by a ray from the camera to the focus or to any target,
	/// and fades back in those no longer in the way.
	/// </summary>
	private void UpdateFaders(Vector3 focus)
	{
		if (_faders.Count == 0 && _fadedFaders.Count == 0)
		{
			return;
		}

		_blockingFaders.Clear();
		AddBlockingFaders(focus);
		for (int i = 0; i < _followTargets.Count; i++)
		{
			if (_followTargets[i].target.gameObject.activeInHierarchy)
			{
				AddBlockingFaders(_followTargets[i].GetOffsetPos());
			}
		}

		for (int i = _fadedFaders.Count - 1; i >= 0; i--)
		{
			CameraFader fader = _fadedFaders[i];
			if (!fader)
			{
				_fadedFaders.RemoveAt(i);
			}
			else if (!_blockingFaders.Contains(fader))
			{
				fader.SetInvisible(false);
				_fadedFaders.RemoveAt(i);
			}
		}

		for (int i = 0; i < _blockingFaders.Count; i++)
		{
			if (!_fadedFaders.Contains(_blockingFaders[i]))
			{
				_blockingFaders[i].SetInvisible(true);
				_fadedFaders.Add(_blockingFaders[i]);
			}
		}
	}

	private void AddBlockingFaders(Vector3 point)
	{
		Vector3 toPoint = point - transform.position;
		float distance = toPoint.magnitude;
		if (distance <= Mathf.Epsilon)
		{
			return;
		}

		int hits = Physics.RaycastNonAlloc(transform.position, toPoint / distance, _fadeHits, distance, ~0, QueryTriggerInteraction.Ignore);
		for (int i = 0; i < hits; i++)
		{
			CameraFader fader = _fadeHits[i].collider ? _fadeHits[i].collider.GetComponentInParent<CameraFader>() : null;
			if (fader && fader.isActiveAndEnabled && _faders.Contains(fader) && !_blockingFaders.Contains(fader))
			{
				_blockingFaders.Add(fader);
			}
		}
	}
	#endregion // Faders

	#region Debug
	/// <summary>
	/// In debug mode the camera stops following and the active device flies it: the left stick
	/// moves it over the ground plane of its view, the triggers lower and raise it.
	/// </summary>
	public static void SetDebugMode(bool debugMode)
	{
		instance._debugMode = debugMode;
	}

	private void UpdateDebugCamera()
	{
		InputDevice device = InputManager.ActiveDevice;
		if (device == null)
		{
			return;
		}

		Vector3 forward = transform.forward;
		forward.y = 0f;
		forward = forward.sqrMagnitude > Mathf.Epsilon ? forward.normalized : Vector3.forward;
		Vector3 right = Vector3.Cross(Vector3.up, forward);

		Vector2 stick = device.LeftStick.Vector;
		float vertical = device.RightTrigger.Value - device.LeftTrigger.Value;
		Vector3 move = right * stick.x + forward * stick.y + Vector3.up * vertical;
		transform.position += move * _debugMoveSpeed * Time.unscaledDeltaTime;
	}
	#endregion // Debug

	#region Parts
	public Camera GetUIVFXCam()
	{
		return _uiVFXCam;
	}

	public static PostProcessingBehaviour GetPostProcessing()
	{
		return instance._postProcessing;
	}

	public static UIBlur GetUIBlur()
	{
		return instance._uiBlur;
	}

	public static HistoryRender GetHistoryRender()
	{
		return instance._historyRender;
	}

	/// <summary>
	/// The spawn point carried with the camera, used to bring players back into view.
	/// </summary>
	public static SpawnPoint GetSpawnPoint()
	{
		return instance._spawnPoint;
	}
	#endregion // Parts
}
