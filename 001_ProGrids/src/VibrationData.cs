using System;
using InControl;

/// <summary>
/// One rumble request: the device to shake, the strength of each motor and how long it lasts.
/// Tuning assets hold templates without a device; callers copy a template and name the device.
/// </summary>
[Serializable]
public struct VibrationData
{
	/// <summary>
	/// Filled in at run time, so it is not stored with the tuning values.
	/// </summary>
	[NonSerialized]
	public InputDevice inputDevice;

	public float leftStrength;
	public float rightStrength;

	/// <summary>
	/// Seconds left; Vibrator counts it down in unscaled time.
	/// </summary>
	public float time;

	/// <summary>
	/// The sound the rumble goes with, so a rumble can be matched to the event that caused it.
	/// </summary>
	public GameSound gameSound;

	/// <summary>
	/// Copies the strengths, time and sound of the template and aims them at the given device.
	/// </summary>
	public VibrationData(InputDevice inInputDevice, VibrationData inTemplate)
	{
		inputDevice = inInputDevice;
		leftStrength = inTemplate.leftStrength;
		rightStrength = inTemplate.rightStrength;
		time = inTemplate.time;
		gameSound = inTemplate.gameSound;
	}
}
