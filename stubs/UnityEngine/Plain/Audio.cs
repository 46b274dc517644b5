// Stand-in for UnityEngine.AudioClip (+ AudioDataLoadState) and UnityEngine.Audio.AudioMixer:
// clips hold their length and load state, the mixer holds its exposed parameters; nothing plays.

namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3
	}

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public AudioDataLoadState loadState { get; private set; }

		/// <summary>Length in seconds.</summary>
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		/// <summary>A clip of the given size (its sample data is silence; nothing is held).</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}

		/// <summary>Loads at once: there is no data to read.</summary>
		public bool LoadAudioData()
		{
			loadState = AudioDataLoadState.Loaded;
			return true;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly ValueTable<string, float> _parameters = new ValueTable<string, float>();

		/// <summary>Sets an exposed parameter (e.g. a group's volume in dB); always accepted here.</summary>
		public bool SetFloat(string name, float value)
		{
			_parameters[name] = value;
			return true;
		}

		/// <summary>The value last set, or false when the parameter was never set.</summary>
		public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);

		public bool ClearFloat(string name) => _parameters.Remove(name);
	}
}
