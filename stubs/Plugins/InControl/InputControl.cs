// Stand-in for InControl's controls (OneAxisInputControl, InputControl, TwoAxisInputControl) and InputControlType:
// each control holds a value the host sets; InputManager commits it once per frame, so WasPressed/WasReleased
// are true for exactly the frame after a change. No joystick is read here.
using UnityEngine;

namespace InControl
{
	/// <summary>The controls the game names. None (0) is what an unmapped binding falls back to.</summary>
	public enum InputControlType
	{
		None = 0,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
		RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		Action1, Action2, Action3, Action4,
		Command, Select
	}

	/// <summary>One analog or button value with its pressed state and the one-frame edges.</summary>
	public class OneAxisInputControl
	{
		/// <summary>A value at or above this counts as pressed.</summary>
		public const float PressThreshold = 0.5f;

		private float _pendingValue;

		public float Value { get; private set; }
		public bool IsPressed { get; private set; }
		public bool WasPressed { get; private set; }
		public bool WasReleased { get; private set; }

		/// <summary>Sets the value the next commit takes (clamped to 0..1).</summary>
		internal void SetPending(float value)
		{
			_pendingValue = Mathf.Clamp01(value);
		}

		/// <summary>Takes the pending value; returns true when the value changed.</summary>
		internal bool Commit()
		{
			bool wasPressed = IsPressed;
			bool changed = _pendingValue != Value;
			Value = _pendingValue;
			IsPressed = Value >= PressThreshold;
			WasPressed = IsPressed && !wasPressed;
			WasReleased = !IsPressed && wasPressed;
			return changed;
		}

		public static implicit operator float(OneAxisInputControl control)
		{
			return control == null ? 0f : control.Value;
		}
	}

	/// <summary>A device's named control: its type, a display handle and whether it is passive.</summary>
	public class InputControl : OneAxisInputControl
	{
		/// <summary>Returned for a type the device does not have; never changes.</summary>
		public static readonly InputControl Null = new InputControl(InputControlType.None, "None");

		public InputControlType Target { get; private set; }
		public string Handle { get; private set; }
		/// <summary>Passive controls report values without taking input priority (never set for the host's devices).</summary>
		public bool Passive { get; set; }

		public InputControl(InputControlType target, string handle)
		{
			Target = target;
			Handle = handle;
		}
	}

	/// <summary>A stick: X = right - left, Y = up - down of its four direction controls.</summary>
	public class TwoAxisInputControl
	{
		public InputControl Up { get; private set; }
		public InputControl Down { get; private set; }
		public InputControl Left { get; private set; }
		public InputControl Right { get; private set; }

		public TwoAxisInputControl(InputControl up, InputControl down, InputControl left, InputControl right)
		{
			Up = up;
			Down = down;
			Left = left;
			Right = right;
		}

		public float X { get { return Right.Value - Left.Value; } }
		public float Y { get { return Up.Value - Down.Value; } }
		public Vector2 Vector { get { return new Vector2(X, Y); } }

		public static implicit operator Vector2(TwoAxisInputControl control)
		{
			return control.Vector;
		}
	}
}
