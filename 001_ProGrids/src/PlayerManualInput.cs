/*
 * Reads one player's input device through a per-player rebind map and exposes the results as stick
 * vectors and button states. It also picks which nearby interactable the player is targeting.
 * CacheInputControls resolves each logical InputType to a device control once. The stick and
 * button overrides then read those cached controls. Interact targeting runs two ways: the sensor's
 * enter and exit callbacks, wired in OnEnable and removed in OnDisable, and a per-frame check in
 * Update that picks up or drops targets the callbacks missed. SelectInteract and DeselectInteract
 * are the only places that set or clear the target and its callback subscription.
 */
using System;
using System.Collections.Generic;
using InControl;
using LinqTools;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerManualInput : PlayerInput
{
	/// <summary>
	/// The combiner flattens every request's type list into one list in request order, keeping
	/// duplicates, so an empty request set yields an empty list.
	/// </summary>
	public LensManager<List<Type>> bannedInteractTypeLens = new LensManager<List<Type>>(
		requests =>
		{
			var output = new List<Type>();

			foreach (var request in requests)
			{
				output.AddRange(request);
			}

			return output;
		});

	private InteractTriggerSensor _interactSensor;
	private InteractTrigger _targetInteract;

	private bool _hasTargetInteract;
	private bool _interacting;

	private InputControl _moveXControl;
	private InputControl _moveX2Control;
	private InputControl _moveYControl;
	private InputControl _moveY2Control;
	private InputControl _swingXControl;
	private InputControl _swingX2Control;
	private InputControl _swingYControl;
	private InputControl _swingY2Control;
	private InputControl _jumpControl;
	private InputControl _jump2Control;
	private InputControl _dashControl;
	private InputControl _dash2Control;
	private InputControl _liftControl;
	private InputControl _dropControl;
	private InputControl _pauseControl;
	private InputControl _pause2Control;

	/// <summary>
	/// Maps the int value of an InputType to the int value of an InputControlType, read from the
	/// player's save data.
	/// </summary>
	private Dictionary<int, int> _inputControlTypeMap;

	private bool _hasMainCamTransform;
	private Transform _mainCamTransform;

	private Vector2 _leftStick = Vector2.zero;
	private Vector2 _rightStick = Vector2.zero;

	public InteractTrigger GetTargetInteract()
	{
		return _targetInteract;
	}

	public bool HasTargetInteract()
	{
		return _hasTargetInteract;
	}

	public bool IsInteracting()
	{
		return _interacting;
	}

	/// <summary>
	/// Must run after the player info and device exist, and again whenever the device or rebinds
	/// change, because every input query reads only these cached controls.
	/// </summary>
	public void CacheInputControls()
	{
		_inputControlTypeMap = GetPlayer().GetInfo().saveData.GetControlsRebindMap();

		_moveXControl = GetInput().GetControl(GetControlType(InputType.MoveX));
		_moveX2Control = GetInput().GetControl(GetControlType(InputType.MoveX2));
		_moveYControl = GetInput().GetControl(GetControlType(InputType.MoveY));
		_moveY2Control = GetInput().GetControl(GetControlType(InputType.MoveY2));
		_swingXControl = GetInput().GetControl(GetControlType(InputType.SwingX));
		_swingX2Control = GetInput().GetControl(GetControlType(InputType.SwingX2));
		_swingYControl = GetInput().GetControl(GetControlType(InputType.SwingY));
		_swingY2Control = GetInput().GetControl(GetControlType(InputType.SwingY2));
		_jumpControl = GetInput().GetControl(GetControlType(InputType.Jump));
		_jump2Control = GetInput().GetControl(GetControlType(InputType.Jump2));
		_dashControl = GetInput().GetControl(GetControlType(InputType.Dash));
		_dash2Control = GetInput().GetControl(GetControlType(InputType.Dash2));
		_liftControl = GetInput().GetControl(GetControlType(InputType.Lift));
		_dropControl = GetInput().GetControl(GetControlType(InputType.Drop));
		_pauseControl = GetInput().GetControl(GetControlType(InputType.Pause));
		_pause2Control = GetInput().GetControl(GetControlType(InputType.Pause2));
	}

	/// <summary>
	/// When the rebind map has no entry for the input, this returns the enum's default (zero) value
	/// instead of failing.
	/// </summary>
	private InputControlType GetControlType(InputType inputType)
	{
		var controlTypeInt = 0;
		var controlType = new InputControlType();

		if (_inputControlTypeMap.TryGetValue((int)inputType, out controlTypeInt))
		{
			controlType = (InputControlType)controlTypeInt;
		}

		return controlType;
	}

	/// <summary>
	/// Returns the control cached by CacheInputControls, so it reflects rebinds only as of the last
	/// cache.
	/// </summary>
	public InputControl GetInputControl(InputType inputType)
	{
		switch (inputType)
		{
		case InputType.MoveX:
			return _moveXControl;
		case InputType.MoveX2:
			return _moveX2Control;
		case InputType.MoveY:
			return _moveYControl;
		case InputType.MoveY2:
			return _moveY2Control;
		case InputType.SwingX:
			return _swingXControl;
		case InputType.SwingX2:
			return _swingX2Control;
		case InputType.SwingY:
			return _swingYControl;
		case InputType.SwingY2:
			return _swingY2Control;
		case InputType.Jump:
			return _jumpControl;
		case InputType.Jump2:
			return _jump2Control;
		case InputType.Dash:
			return _dashControl;
		case InputType.Dash2:
			return _dash2Control;
		case InputType.Lift:
			return _liftControl;
		case InputType.Drop:
			return _dropControl;
		case InputType.Pause:
			return _pauseControl;
		case InputType.Pause2:
			return _pause2Control;
		default:
			Debug.LogError("Not a valid control");
			return null;
		}
	}

	public override bool AnyInput()
	{
		// The device check runs first, so the base is not consulted while no device is assigned.
		return HasInput() && base.AnyInput();
	}

	public InputDevice GetInput()
	{
		return GetPlayer().GetInfo().inputDevice;
	}

	public bool HasInput()
	{
		return GetPlayer().GetInfo().HasInputDevice();
	}

	/// <summary>
	/// The control checks below all add the same rule: a player without an input device never has
	/// control.
	/// </summary>
	public override bool HasFullControl()
	{
		return base.HasFullControl() && HasInput();
	}

	public override bool HasTopControl()
	{
		return base.HasTopControl() && HasInput();
	}

	public override bool HasBottomControl()
	{
		return base.HasBottomControl() && HasInput();
	}

	/// <summary>
	/// Looks up the main camera lazily. The flag becomes true only when a transform was actually
	/// found, so a missing camera is looked up again on the next access.
	/// </summary>
	private Transform mainCamTransform
	{
		get
		{
			if (!_hasMainCamTransform)
			{
				_mainCamTransform = Camera.main.GetComponent<Transform>();
				_hasMainCamTransform = _mainCamTransform;
			}

			return _mainCamTransform;
		}
	}

	private void OnEnable()
	{
		// Searches inactive children too, because OnDisable deactivates the sensor's object.
		if (!_interactSensor)
		{
			_interactSensor = GetPlayer().GetPayload().GetComponentInChildren<InteractTriggerSensor>(true);
		}

		// Targeting callbacks are wired only when no GameStateGameMode state is active; otherwise
		// the sensor stays in whatever state it was in.
		if (!GameManager.GSM.GetActiveState<GameStateGameMode>())
		{
			_interactSensor.gameObject.SetActive(true);
			_interactSensor.SensedCallback += OnEnterInteract;
			_interactSensor.UnsensedCallback += OnExitInteract;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		CacheInputControls();
	}

	/// <summary>
	/// Polling backs up the sensor callbacks. It takes the first sensed trigger once nothing is
	/// selected, and it drops a target that was destroyed (Unity null) or can no longer be used.
	/// </summary>
	private void Update()
	{
		if (!HasTargetInteract() && _interactSensor.GetSensed().Count > 0)
		{
			var interact = _interactSensor.GetSensed()[0];
			if (interact && interact.CanBeUsed(this))
			{
				SelectInteract(interact);
			}
		}
		else if (HasTargetInteract() && (!_targetInteract || !_targetInteract.CanBeUsed(this)))
		{
			DeselectInteract();
		}

		if (HasBottomControl())
		{
			if (JumpPressed())
			{
				// Records when jump was pressed, but only while the player has bottom control.
				_lastJumpInputTime = Time.time;
			}

			if (Jump2Pressed())
			{
				_lastJump2InputTime = Time.time;
			}
		}
	}

	/// <summary>
	/// The flag is stored even with no target, and the target is told only while one is selected.
	/// </summary>
	public void SetInteracting(bool setInteracting)
	{
		if (HasTargetInteract())
		{
			GetTargetInteract().SetInputActive(setInteracting);
		}

		_interacting = setInteracting;
	}

	/// <summary>
	/// Sets the back-reference, the flag and the interact subscription together; DeselectInteract
	/// undoes all of them.
	/// </summary>
	private void SelectInteract(InteractTrigger inInteract)
	{
		_targetInteract = inInteract;
		_targetInteract.playerManualInput = this;
		_hasTargetInteract = _targetInteract;
		_targetInteract.InteractCallback += OnInteracted;
		_targetInteract.OnStartHover(GetPlayer().GetPhysics().GetSausage().transform);
	}

	/// <summary>
	/// The target may already be destroyed, so cleanup on it is guarded, while the local state is
	/// always cleared.
	/// </summary>
	public void DeselectInteract()
	{
		if (_targetInteract)
		{
			_targetInteract.InteractCallback -= OnInteracted;
			_targetInteract.OnEndHover();
			_targetInteract.playerManualInput = null;
		}

		_hasTargetInteract = false;
		_targetInteract = null;
	}

	private void OnEnterInteract(InteractTrigger inInteract)
	{
		// The first usable trigger wins; later entries are ignored until the current target is
		// dropped.
		if (!HasTargetInteract() && inInteract.CanBeUsed(this))
		{
			SelectInteract(inInteract);
		}
	}

	private void OnExitInteract(InteractTrigger inInteract)
	{
		// Exits of triggers other than the current target are ignored.
		if (_targetInteract == inInteract)
		{
			DeselectInteract();
		}
	}

	/// <summary>
	/// After each interaction the target is checked again. A still-usable target gets its hover
	/// restarted. Otherwise interacting is switched off before deselecting, so the target still
	/// receives SetInputActive(false).
	/// </summary>
	private void OnInteracted()
	{
		if (_targetInteract.CanBeUsed(this))
		{
			_targetInteract.OnStartHover(GetPlayer().GetPhysics().GetSausage().transform);
		}
		else
		{
			_targetInteract.OnEndHover();
			SetInteracting(false);
			DeselectInteract();
		}
	}

	public override Vector2 GetLeftStick(bool cameraRelative)
	{
		if (GetPlayer().GetInfo().HasInputDevice())
		{
			// Each axis combines two controls, with the first one negated. For example, MoveX at
			// 0.8 and MoveX2 at 0 give x = -0.8. A zero result skips flipping and normalising and
			// is returned as is.
			_leftStick = new Vector2(-GetInputControl(InputType.MoveX) + GetInputControl(InputType.MoveX2), GetInputControl(InputType.MoveY) - GetInputControl(InputType.MoveY2));
			if (_leftStick != Vector2.zero)
			{
				if (flipSticksLens)
				{
					_leftStick *= -1.0f;
				}

				if (cameraRelative)
				{
					_leftStick = ConvertInputToCameraSpace(NormalizeDiagonalInput(_leftStick));
				}
				else
				{
					_leftStick = NormalizeDiagonalInput(_leftStick);
				}
			}
		}
		else
		{
			_leftStick = Vector2.zero;
		}

		return _leftStick;
	}

	public override Vector2 GetRightStick(bool cameraRelative)
	{
		if (GetPlayer().GetInfo().HasInputDevice())
		{
			// Built the same way as the left stick, from the swing controls.
			_rightStick = new Vector2(-GetInputControl(InputType.SwingX) + GetInputControl(InputType.SwingX2), GetInputControl(InputType.SwingY) - GetInputControl(InputType.SwingY2));
			if (_rightStick != Vector2.zero)
			{
				if (flipSticksLens)
				{
					_rightStick *= -1.0f;
				}

				if (cameraRelative)
				{
					_rightStick = ConvertInputToCameraSpace(NormalizeDiagonalInput(_rightStick));
				}
				else
				{
					_rightStick = NormalizeDiagonalInput(_rightStick);
				}
			}
		}
		else
		{
			_rightStick = Vector2.zero;
		}

		return _rightStick;
	}

	public override float GetDropTrigger()
	{
		// The trigger and button overrides all use InControl semantics: Value is the analog
		// amount, WasPressed is true only on the frame the press began, and IsPressed is true
		// while it is held.
		return (GetInputControl(InputType.Drop) as OneAxisInputControl).Value;
	}

	public override bool DropTriggerPressed()
	{
		return (GetInputControl(InputType.Drop) as OneAxisInputControl).WasPressed;
	}

	public override bool DropTriggerHeld()
	{
		return (GetInputControl(InputType.Drop) as OneAxisInputControl).IsPressed;
	}

	public override float GetLiftTrigger()
	{
		return (GetInputControl(InputType.Lift) as OneAxisInputControl).Value;
	}

	public override bool LiftTriggerPressed()
	{
		return (GetInputControl(InputType.Lift) as OneAxisInputControl).WasPressed;
	}

	public override bool LiftTriggerHeld()
	{
		return (GetInputControl(InputType.Lift) as OneAxisInputControl).IsPressed;
	}

	public override bool JumpPressed()
	{
		return (GetInputControl(InputType.Jump) as OneAxisInputControl).WasPressed;
	}

	public override bool JumpHeld()
	{
		return (GetInputControl(InputType.Jump) as OneAxisInputControl).IsPressed;
	}

	public override bool Jump2Pressed()
	{
		return (GetInputControl(InputType.Jump2) as OneAxisInputControl).WasPressed;
	}

	public override bool Jump2Held()
	{
		return (GetInputControl(InputType.Jump2) as OneAxisInputControl).IsPressed;
	}

	public override bool DashPressed()
	{
		return (GetInputControl(InputType.Dash) as OneAxisInputControl).WasPressed;
	}

	public override bool DashHeld()
	{
		return (GetInputControl(InputType.Dash) as OneAxisInputControl).IsPressed;
	}

	public override bool Dash2Pressed()
	{
		return (GetInputControl(InputType.Dash2) as OneAxisInputControl).WasPressed;
	}

	public override bool Dash2Held()
	{
		return (GetInputControl(InputType.Dash2) as OneAxisInputControl).IsPressed;
	}

	public override bool PausePressed()
	{
		return (GetInputControl(InputType.Pause) as OneAxisInputControl).WasPressed;
	}

	public override bool PauseHeld()
	{
		return (GetInputControl(InputType.Pause) as OneAxisInputControl).IsPressed;
	}

	public override bool Pause2Pressed()
	{
		return (GetInputControl(InputType.Pause2) as OneAxisInputControl).WasPressed;
	}

	public override bool Pause2Held()
	{
		return (GetInputControl(InputType.Pause2) as OneAxisInputControl).IsPressed;
	}

	/// <summary>
	/// Rotates stick input by the camera's heading only. Pitch is zeroed temporarily, stick y is
	/// moved to world z, and the world x and z of the result become the output x and y. The
	/// camera's rotation is restored afterwards.
	/// </summary>
	private Vector2 ConvertInputToCameraSpace(Vector2 inputVec)
	{
		var transformedVec = (Vector3)inputVec;

		// The cached flag is checked first, so the lazy lookup runs only until a camera transform
		// has been found.
		if (_hasMainCamTransform || mainCamTransform)
		{
			var storeRot = mainCamTransform.eulerAngles;
			mainCamTransform.eulerAngles = mainCamTransform.eulerAngles.SetX(0.0f);

			transformedVec.z = inputVec.y;
			transformedVec = mainCamTransform.TransformDirection(transformedVec);
			transformedVec.y = transformedVec.z;

			mainCamTransform.eulerAngles = storeRot;
		}

		// Converting to Vector2 drops the temporary z component.
		return transformedVec;
	}

	/// <summary>
	/// Clears the stored stick values and re-caches the controls when GetInput() evaluates true,
	/// picking up a new device or new rebinds.
	/// </summary>
	public override void ResetInputs()
	{
		_leftStick = Vector2.zero;
		_rightStick = Vector2.zero;
		if (GetInput())
		{
			CacheInputControls();
		}
	}

	/// <summary>
	/// Limits the length to 1 without scaling shorter input up. For example, (1, 1) has length
	/// 1.414 and becomes about (0.707, 0.707), while (0.5, 0) is unchanged.
	/// </summary>
	private Vector2 NormalizeDiagonalInput(Vector2 inputVec)
	{
		return Vector2.ClampMagnitude(inputVec, Mathf.Min(inputVec.magnitude, 1.0f));
	}

	/// <summary>
	/// Stops any active interaction before unhooking the sensor, so a disabled player does not
	/// leave a target in the interacting state.
	/// </summary>
	private void OnDisable()
	{
		if (IsInteracting())
		{
			SetInteracting(false);
		}

		if (_interactSensor)
		{
			_interactSensor.gameObject.SetActive(false);
			_interactSensor.SensedCallback -= OnEnterInteract;
			_interactSensor.UnsensedCallback -= OnExitInteract;
		}
	}
}
