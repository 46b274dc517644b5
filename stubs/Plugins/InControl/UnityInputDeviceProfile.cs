// Stand-in for InControl's Unity joystick profile types (UnityInputDeviceProfile, InputControlMapping,
// InputControlSource, InputRange, InputDeviceClass, InputDeviceStyle, [AutoDiscover]): data only, as the game's
// SwitchControllerProfile fills it. No joystick driver reads these mappings here.
using System;

namespace InControl
{
	/// <summary>Marks a profile class for discovery.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class AutoDiscoverAttribute : Attribute
	{
	}

	public enum InputDeviceClass
	{
		Unknown,
		Controller
	}

	public enum InputDeviceStyle
	{
		Unknown,
		NintendoSwitch
	}

	public enum InputControlSourceType
	{
		Button,
		Analog
	}

	/// <summary>A joystick button or axis by index.</summary>
	public struct InputControlSource
	{
		public InputControlSourceType SourceType;
		public int Index;

		public InputControlSource(InputControlSourceType sourceType, int index)
		{
			SourceType = sourceType;
			Index = index;
		}
	}

	/// <summary>A value range; a mapping rescales its source range to its target range.</summary>
	public struct InputRange
	{
		public static readonly InputRange ZeroToOne = new InputRange(0f, 1f);
		public static readonly InputRange ZeroToMinusOne = new InputRange(0f, -1f);

		public float Value0;
		public float Value1;

		public InputRange(float value0, float value1)
		{
			Value0 = value0;
			Value1 = value1;
		}
	}

	public class InputControlMapping
	{
		public string Handle;
		public InputControlType Target;
		public InputControlSource Source;
		public InputRange SourceRange = InputRange.ZeroToOne;
		public InputRange TargetRange = InputRange.ZeroToOne;
		public bool Passive;
	}

	public class UnityInputDeviceProfile
	{
		public string Name { get; protected set; }
		public string Meta { get; protected set; }
		public InputDeviceClass DeviceClass { get; protected set; }
		public InputDeviceStyle DeviceStyle { get; protected set; }
		public string[] IncludePlatforms { get; protected set; }
		public string[] JoystickNames { get; protected set; }
		public string[] JoystickRegex { get; protected set; }
		public InputControlMapping[] ButtonMappings { get; protected set; }
		public InputControlMapping[] AnalogMappings { get; protected set; }

		/// <summary>
		/// Only Button0 to Button7 and Analog0 to Analog6 exist in this stub, where InControl's
		/// UnityInputDeviceProfile offers sources up to Button19 and Analog19, so a profile naming
		/// a higher index does not compile here.
		/// </summary>
		protected static InputControlSource Button0 { get { return new InputControlSource(InputControlSourceType.Button, 0); } }
		protected static InputControlSource Button1 { get { return new InputControlSource(InputControlSourceType.Button, 1); } }
		protected static InputControlSource Button2 { get { return new InputControlSource(InputControlSourceType.Button, 2); } }
		protected static InputControlSource Button3 { get { return new InputControlSource(InputControlSourceType.Button, 3); } }
		protected static InputControlSource Button4 { get { return new InputControlSource(InputControlSourceType.Button, 4); } }
		protected static InputControlSource Button5 { get { return new InputControlSource(InputControlSourceType.Button, 5); } }
		protected static InputControlSource Button6 { get { return new InputControlSource(InputControlSourceType.Button, 6); } }
		protected static InputControlSource Button7 { get { return new InputControlSource(InputControlSourceType.Button, 7); } }
		protected static InputControlSource Analog0 { get { return new InputControlSource(InputControlSourceType.Analog, 0); } }
		protected static InputControlSource Analog1 { get { return new InputControlSource(InputControlSourceType.Analog, 1); } }
		protected static InputControlSource Analog2 { get { return new InputControlSource(InputControlSourceType.Analog, 2); } }
		protected static InputControlSource Analog3 { get { return new InputControlSource(InputControlSourceType.Analog, 3); } }
		protected static InputControlSource Analog4 { get { return new InputControlSource(InputControlSourceType.Analog, 4); } }
		protected static InputControlSource Analog5 { get { return new InputControlSource(InputControlSourceType.Analog, 5); } }
		protected static InputControlSource Analog6 { get { return new InputControlSource(InputControlSourceType.Analog, 6); } }
	}
}
