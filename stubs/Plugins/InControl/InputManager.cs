// Stand-in for InControl.InputManager: the device list the host fills (AttachDevice/DetachDevice), ActiveDevice
// and the attach/detach events. Once per frame, on UnityEngine.EngineLoop.BeforeUpdate, it commits every attached
// device's pending control values. No joystick driver runs here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		private static readonly List<InputDevice> _devices = new List<InputDevice>();
		private static InputDevice _activeDevice = InputDevice.Null;

		public static event Action<InputDevice> OnDeviceAttached;
		public static event Action<InputDevice> OnDeviceDetached;

		/// <summary>The attached devices in attach order.</summary>
		public static ReadOnlyCollection<InputDevice> Devices { get; private set; }

		/// <summary>
		/// The device whose controls changed most recently; before any change, the first attached device;
		/// InputDevice.Null when none is attached. Never null.
		/// </summary>
		public static InputDevice ActiveDevice { get { return _activeDevice; } }

		static InputManager()
		{
			Devices = _devices.AsReadOnly();
			Subscribe();
		}

		/// <summary>Host hook: attaches a device and raises OnDeviceAttached.</summary>
		public static void AttachDevice(InputDevice device)
		{
			Subscribe();
			if (device == null || ReferenceEquals(device, InputDevice.Null) || _devices.Contains(device))
			{
				return;
			}
			_devices.Add(device);
			device.IsAttached = true;
			if (ReferenceEquals(_activeDevice, InputDevice.Null))
			{
				_activeDevice = device;
			}
			if (OnDeviceAttached != null)
			{
				OnDeviceAttached(device);
			}
		}

		/// <summary>Host hook: detaches a device and raises OnDeviceDetached; the active device falls back to the first left.</summary>
		public static void DetachDevice(InputDevice device)
		{
			if (device == null || !_devices.Remove(device))
			{
				return;
			}
			device.IsAttached = false;
			if (ReferenceEquals(_activeDevice, device))
			{
				_activeDevice = _devices.Count > 0 ? _devices[0] : InputDevice.Null;
			}
			if (OnDeviceDetached != null)
			{
				OnDeviceDetached(device);
			}
		}

		/// <summary>Commits every attached device's pending values; the last device with a change becomes active.</summary>
		private static void Update()
		{
			for (int i = 0; i < _devices.Count; i++)
			{
				if (_devices[i].Commit())
				{
					_activeDevice = _devices[i];
				}
			}
		}

		private static void Subscribe()
		{
			// Re-subscribing is harmless and survives an engine reset that drops its subscribers.
			EngineLoop.BeforeUpdate -= Update;
			EngineLoop.BeforeUpdate += Update;
		}
	}
}
