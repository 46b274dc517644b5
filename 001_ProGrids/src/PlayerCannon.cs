/*
 * Lets a player ride, aim and be launched from a cannon. OnTriggerEnter puts the player's physics
 * in Vehicle state, ties its rigidbody to the ConfigurableJoint and blocks bottom control.
 * FixedUpdate tilts the cannon by the left stick relative to the camera and aligns the rider. In
 * Update a jump detaches the rider, launches them, clears _player and starts
 * ReturnToCenteredRoutine. OnGrounded is hooked at launch and undoes the flight settings on
 * landing. While the cannon returns, its sphere collider is off and _returnRoutine is set, so no
 * new rider is taken.
 */
using System.Collections;
using UnityEngine;

public class PlayerCannon : EvreNix
{
	private Player _player;

	private Coroutine _returnRoutine;

	private ConfigurableJoint _joint;

	[SerializeField]
	private float _rotateSpeed = 25f;

	[SerializeField]
	private float _maxTurnAngle = 90f;

	[SerializeField]
	private float _returnTime = 1f;

	[SerializeField]
	private float _launchForce = 300f;

	[SerializeField]
	private float _anchorOffset = 0.15f;

	private Quaternion _initRot = Quaternion.identity;

	private void Awake()
	{
		_initRot = base.transform.rotation;
		_joint = GetComponent<ConfigurableJoint>();
	}

	private void Update()
	{
		// This acts only while a rider with input has pressed jump.
		if (!_player || !_player.HasInput() || !_player.GetInput().AnyJumpPressed())
		{
			return;
		}
		GameSounds.PostEvent(GameSound.SFX_OW_ManCannon, base.gameObject);
		_player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
		_joint.connectedBody = null;
		// A drag mod of 0 keyed to this cannon lasts for the flight, and OnGrounded removes it.
		_player.GetPhysics().involuntaryDragModLens.AddRequest(new LensHandle<float>(this, 0f));
		_player.GetPhysics().OnGroundedCallback += OnGrounded;
		_player.GetPhysics().ChangeState(PhysicsStateType.HitReact);
		_player.GetPhysics().AddInvoluntaryForce(base.transform.up * _launchForce);
		// _player is cleared before the return so FixedUpdate stops steering at once.
		_player = null;
		_returnRoutine = StartCoroutine(ReturnToCenteredRoutine());
	}

	private void FixedUpdate()
	{
		if ((bool)_player && (bool)_player.GetInput())
		{
			Vector2 leftStick = _player.GetInput().GetLeftStick(false);
			// The yaw is saved and restored below, so the stick only tilts the cannon.
			float y = base.transform.localEulerAngles.y;
			float num = _rotateSpeed * Time.deltaTime;
			// Stick x rolls the cannon around the camera's forward axis and stick y pitches it
			// around the camera's right axis, each converted to local space. num is degrees per
			// second times the frame time.
			base.transform.rotation *= Quaternion.Euler(base.transform.InverseTransformVector(Camera.main.transform.forward) * (0f - leftStick.x) * num);
			base.transform.rotation *= Quaternion.Euler(base.transform.InverseTransformVector(Camera.main.transform.right) * leftStick.y * num);
			Vector3 localEulerAngles = base.transform.localEulerAngles;
			// Euler angles come back in the range 0..360. They are remapped to -180..180 so the
			// clamp works, so 350 becomes -10.
			if (localEulerAngles.x > 180f)
			{
				localEulerAngles.x -= 360f;
			}
			if (localEulerAngles.z > 180f)
			{
				localEulerAngles.z -= 360f;
			}
			Vector2 vector = new Vector2(localEulerAngles.x, localEulerAngles.z);
			// Tilt is clamped as one vector. With a limit of 90, (80,80) has a magnitude of about
			// 113 and scales to about (63.6,63.6).
			vector = Vector2.ClampMagnitude(vector, _maxTurnAngle);
			base.transform.localEulerAngles = WadeUtils.SetY(WadeUtils.SetXZ(localEulerAngles, vector), y);
			// The connected anchor eases toward a point _anchorOffset above.
			_joint.connectedAnchor = Vector3.Lerp(_joint.connectedAnchor, Vector3.up * _anchorOffset, Time.deltaTime * 15f);
			Vector3 position = Singleton<CameraManager>.instance.transform.position;
			position.y = _player.GetPhysics().transform.position.y;
			// The rider turns to face the camera horizontally.
			WadeUtils.LerpLookAt(_player.GetPhysics().transform, position, _player.GetPhysics().transform.up, Time.deltaTime * 7f);
			_player.GetPhysics().AlignToNormalAndDirection(base.transform.up, 15f);
		}
	}

	private IEnumerator ReturnToCenteredRoutine()
	{
		base.sphereCollider.enabled = false;
		Quaternion startRot = base.transform.rotation;
		float num = 0f;
		while (num < _returnTime)
		{
			num += Time.deltaTime;
			float t = Tweakables.Common.bounceOverCurve.Evaluate(num / _returnTime);
			// SlerpUnclamped lets curve values above 1 overshoot _initRot.
			base.transform.rotation = Quaternion.SlerpUnclamped(startRot, _initRot, t);
			yield return null;
		}
		base.sphereCollider.enabled = true;
		_returnRoutine = null;
	}

	private void OnGrounded(ActorPhysics actorPhysics)
	{
		PlayerPhysics obj = actorPhysics as PlayerPhysics;
		// The handler unsubscribes itself, so it runs once per launch.
		obj.OnGroundedCallback -= OnGrounded;
		obj.involuntaryDragModLens.RemoveRequestsWithContext(this);
		obj.ChangeState(PhysicsStateType.Grounded);
	}

	private void OnTriggerEnter(Collider collider)
	{
		// A rider is taken only when the cannon is empty and not returning.
		if (!_player && _returnRoutine == null && (bool)collider.attachedRigidbody)
		{
			PlayerPhysics component = collider.attachedRigidbody.GetComponent<PlayerPhysics>();
			if ((bool)component)
			{
				component.ChangeState(PhysicsStateType.Vehicle);
				_joint.connectedBody = component.rigidbody;
				_player = component.GetPlayer();
				_player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
			}
		}
	}
}
