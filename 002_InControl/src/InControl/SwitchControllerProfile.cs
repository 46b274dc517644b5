/*
 * Describes how one controller's raw Unity joystick buttons and axes become InControl's named
 * controls. Every value is set once in the constructor: identity and style, a platform filter,
 * name matching, and two mapping tables. Button mappings pass digital sources straight through.
 * Analog mappings split each signed axis into two one-sided controls.
 */
namespace InControl
{
	// @cond nodoc
	[AutoDiscover]
	public class SwitchControllerProfile : UnityInputDeviceProfile
	{
		/// <summary>
		/// Mapping order has no effect on which source feeds which target, because each entry names
		/// its own source explicitly.
		/// </summary>
		public SwitchControllerProfile()
		{
			Name = "NX Debug Controller";
			Meta = "NX Debug Controller";

			DeviceClass = InputDeviceClass.Controller;
			DeviceStyle = InputDeviceStyle.NintendoSwitch;

			// Both platform strings are listed, so the profile applies when either name is
			// reported.
			IncludePlatforms = new[] { "NINTENDO SWITCH", "NINTENDO SWITCH SWITCH" };

			JoystickNames = new[] { "NX Debug Controller" };

			// This pattern is broader than the exact name above and can match joystick names that
			// differ from it.
			JoystickRegex = new[] { "controller" };

			// Button0 through Button7 map in order to the four actions, the two bumpers, Select
			// and Command. The Handle is the printed label, so B on Button0 becomes Action1 and A
			// becomes Action2.
			ButtonMappings = new[] {new InputControlMapping {
				Handle = "B",
				Target = InputControlType.Action1,
				Source = Button0
			},new InputControlMapping {
				Handle = "A",
				Target = InputControlType.Action2,
				Source = Button1
			},new InputControlMapping {
				Handle = "Y",
				Target = InputControlType.Action3,
				Source = Button2
			},new InputControlMapping {
				Handle = "X",
				Target = InputControlType.Action4,
				Source = Button3
			},new InputControlMapping {
				Handle = "L",
				Target = InputControlType.LeftBumper,
				Source = Button4
			},new InputControlMapping {
				Handle = "R",
				Target = InputControlType.RightBumper,
				Source = Button5
			},new InputControlMapping {
				Handle = "-",
				Target = InputControlType.Select,
				Source = Button6
			},new InputControlMapping {
				Handle = "+",
				Target = InputControlType.Command,
				Source = Button7
			}
			};

			// Each axis feeds two entries, one for its negative half and one for its positive
			// half. The four right-stick entries are the only ones marked Passive. D-pad Up reads
			// the positive half of Analog6, while stick Up reads the negative half of its axis. ZL
			// and ZR share Analog2, using its positive and negative halves respectively.
			AnalogMappings = new[] {new InputControlMapping {
				// For example, Analog0 at -0.6 lies in ZeroToMinusOne, so LeftStickLeft becomes
				// 0.6 and LeftStickRight stays 0.
				Handle = "LS Left",
				Target = InputControlType.LeftStickLeft,
				Source = Analog0,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne,
			},new InputControlMapping {
				Handle = "LS Right",
				Target = InputControlType.LeftStickRight,
				Source = Analog0,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne,
			},new InputControlMapping {
				Handle = "LS Up",
				Target = InputControlType.LeftStickUp,
				Source = Analog1,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne,
			},new InputControlMapping {
				Handle = "LS Down",
				Target = InputControlType.LeftStickDown,
				Source = Analog1,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne,
			},new InputControlMapping {
				Handle = "RS Left",
				Target = InputControlType.RightStickLeft,
				Source = Analog3,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne,
				Passive = true
			},new InputControlMapping {
				Handle = "RS Right",
				Target = InputControlType.RightStickRight,
				Source = Analog3,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne,
				Passive = true
			},new InputControlMapping {
				Handle = "RS Up",
				Target = InputControlType.RightStickUp,
				Source = Analog4,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne,
				Passive = true
			},new InputControlMapping {
				Handle = "RS Down",
				Target = InputControlType.RightStickDown,
				Source = Analog4,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne,
				Passive = true
			},new InputControlMapping {
				Handle = "Left",
				Target = InputControlType.DPadLeft,
				Source = Analog5,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne
			},new InputControlMapping {
				Handle = "Right",
				Target = InputControlType.DPadRight,
				Source = Analog5,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne
			},new InputControlMapping {
				Handle = "Up",
				Target = InputControlType.DPadUp,
				Source = Analog6,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne
			},new InputControlMapping {
				Handle = "Down",
				Target = InputControlType.DPadDown,
				Source = Analog6,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne
			},new InputControlMapping {
				Handle = "ZL",
				Target = InputControlType.LeftTrigger,
				Source = Analog2,
				SourceRange = InputRange.ZeroToOne,
				TargetRange = InputRange.ZeroToOne,
			},new InputControlMapping {
				Handle = "ZR",
				Target = InputControlType.RightTrigger,
				Source = Analog2,
				SourceRange = InputRange.ZeroToMinusOne,
				TargetRange = InputRange.ZeroToOne,
			}
			};
		}
	}
	// @endcond
}
