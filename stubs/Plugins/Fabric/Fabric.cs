// Stand-in for Fabric (Tazman-Audio) audio events: EventManager accepts every posted event and plays nothing;
// since nothing plays, no event is ever active.
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		PlayEvent,
		StopEvent,
		SetVolume,
		SetPitch,
		SetParameterValue,
		SetFloat,
		Seek,
		SeekSound,
		SetSeconds
	}

	/// <summary>One settable initial value of a posted event.</summary>
	public class InitialiseParameter<T>
	{
		public T Value;
	}

	/// <summary>Initial values passed with an event.</summary>
	public class InitialiseParameters
	{
		public InitialiseParameter<float> _volume = new InitialiseParameter<float>();
	}

	/// <summary>The audio event hub: a component in the scene; Instance is null until one has woken.</summary>
	public class EventManager : MonoBehaviour
	{
		public static EventManager Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public bool PostEvent(string eventName, EventAction eventAction)
		{
			return true;
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter)
		{
			return true;
		}

		public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject)
		{
			return true;
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			return true;
		}

		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject, InitialiseParameters initialiseParameters)
		{
			return true;
		}

		public bool PostEvent(string eventName, GameObject parentGameObject)
		{
			return true;
		}

		public bool PostEvent(string eventName, GameObject parentGameObject, InitialiseParameters initialiseParameters)
		{
			return true;
		}

		/// <summary>Nothing plays here, so no event is active.</summary>
		public bool IsEventActive(string eventName, GameObject parentGameObject)
		{
			return false;
		}
	}
}
