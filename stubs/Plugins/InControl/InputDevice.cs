// Stand-in for InControl.InputDevice: a controller whose control values the host sets (SetControlValue/SetStick);
// InputManager commits them once per frame. Vibration is only held. No hardware is read here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		/// <summary>The device ActiveDevice reports when no device is attached; never attached, never changes.</summary>
		public static readonly InputDevice Null = new InputDevice("None");

		private readonly Dictionary<InputControlType, InputControl> _controlsByType = new Dictionary<InputControlType, InputControl>();
		private readonly List<InputControl> _controls = new List<InputControl>();

		public string Name { get; private set; }
		public Guid GUID { get; private set; }
		public bool IsAttached { get; internal set; }
		public ReadOnlyCollection<InputControl> Controls { get; private set; }

		public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
		public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
		public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
		public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }
		public InputControl Command { get { return GetControl(InputControlType.Command); } }
		public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
		public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
		public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }
		public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }
		public InputControl RightStickButton { get { return GetControl(InputControlType.RightStickButton); } }
		public TwoAxisInputControl LeftStick { get; private set; }
		public TwoAxisInputControl RightStick { get; private set; }

		/// <summary>Last strengths passed to Vibrate (0 after StopVibration).</summary>
		public float LeftVibration { get; private set; }
		public float RightVibration { get; private set; }

		public InputDevice(string name)
		{
			Name = name;
			GUID = Guid.NewGuid();
			foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
			{
				if (type == InputControlType.None)
				{
					continue;
				}
				var control = new InputControl(type, type.ToString());
				_controlsByType[type] = control;
				_controls.Add(control);
			}
			Controls = _controls.AsReadOnly();
			LeftStick = new TwoAxisInputControl(GetControl(InputControlType.LeftStickUp), GetControl(InputControlType.LeftStickDown),
				GetControl(InputControlType.LeftStickLeft), GetControl(InputControlType.LeftStickRight));
			RightStick = new TwoAxisInputControl(GetControl(InputControlType.RightStickUp), GetControl(InputControlType.RightStickDown),
				GetControl(InputControlType.RightStickLeft), GetControl(InputControlType.RightStickRight));
		}

		/// <summary>The control of that type, or InputControl.Null when the device has none (e.g. None).</summary>
		public InputControl GetControl(InputControlType type)
		{
			InputControl control;
			return _controlsByType.TryGetValue(type, out control) ? control : InputControl.Null;
		}

		/// <summary>True on the frame Command was pressed.</summary>
		public bool CommandWasPressed { get { return Command.WasPressed; } }

		/// <summary>True on the frame any control other than a stick direction was pressed.</summary>
		public bool AnyButtonWasPressed
		{
			get
			{
				for (int i = 0; i < _controls.Count; i++)
				{
					if (_controls[i].WasPressed && !IsStickDirection(_controls[i].Target))
					{
						return true;
					}
				}
				return false;
			}
		}

		public void Vibrate(float leftMotor, float rightMotor)
		{
			LeftVibration = leftMotor;
			RightVibration = rightMotor;
		}

		public void StopVibration()
		{
			Vibrate(0f, 0f);
		}

		/// <summary>Host hook: sets a control's value (0..1); it takes effect at the next frame's input commit.</summary>
		public void SetControlValue(InputControlType type, float value)
		{
			GetOwnControl(type).SetPending(value);
		}

		/// <summary>Host hook: sets the left (or right) stick's four directions from a vector; takes effect at the next commit.</summary>
		public void SetStick(bool left, Vector2 value)
		{
			SetControlValue(left ? InputControlType.LeftStickRight : InputControlType.RightStickRight, Mathf.Max(value.x, 0f));
			SetControlValue(left ? InputControlType.LeftStickLeft : InputControlType.RightStickLeft, Mathf.Max(-value.x, 0f));
			SetControlValue(left ? InputControlType.LeftStickUp : InputControlType.RightStickUp, Mathf.Max(value.y, 0f));
			SetControlValue(left ? InputControlType.LeftStickDown : InputControlType.RightStickDown, Mathf.Max(-value.y, 0f));
		}

		/// <summary>Commits every control's pending value; true when any value changed.</summary>
		internal bool Commit()
		{
			bool changed = false;
			for (int i = 0; i < _controls.Count; i++)
			{
				changed |= _controls[i].Commit();
			}
			return changed;
		}

		/// <summary>Attached and not null.</summary>
		public static implicit operator bool(InputDevice device)
		{
			return device != null && device.IsAttached;
		}

		public override string ToString()
		{
			return Name;
		}

		private InputControl GetOwnControl(InputControlType type)
		{
			InputControl control;
			if (ReferenceEquals(this, Null) || !_controlsByType.TryGetValue(type, out control))
			{
				throw new ArgumentException("Device " + Name + " has no settable control " + type);
			}
			return control;
		}

		private static bool IsStickDirection(InputControlType type)
		{
			return type >= InputControlType.LeftStickUp && type <= InputControlType.RightStickRight && type != InputControlType.RightStickButton;
		}
	}
}
