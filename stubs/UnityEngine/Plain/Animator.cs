// Stand-in for UnityEngine.Animator, AnimationClip, RuntimeAnimatorController and AnimatorClipInfo:
// the animator holds its parameters, layer weights, speed and the state last played on each layer;
// no state machine runs and no pose is applied.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		/// <summary>Length in seconds (set by whoever builds the clip).</summary>
		public float length { get; set; }
	}

	/// <summary>The animator's controller asset; here just the clips it holds.</summary>
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public struct AnimatorClipInfo
	{
		public AnimatorClipInfo(AnimationClip clip, float weight)
		{
			this.clip = clip;
			this.weight = weight;
		}

		public AnimationClip clip { get; }
		public float weight { get; }
	}

	public class Animator : Behaviour
	{
		private readonly ValueTable<string, float> _floats = new ValueTable<string, float>();
		private readonly ValueTable<string, bool> _bools = new ValueTable<string, bool>();
		private readonly ValueTable<int, float> _layerWeights = new ValueTable<int, float>();
		private readonly ValueTable<int, string> _layerStates = new ValueTable<int, string>();

		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;

		public void SetFloat(string name, float value) { _floats[name] = value; }
		public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
		public void SetBool(string name, bool value) { _bools[name] = value; }

		/// <summary>Sets the trigger; with no state machine to consume it, it stays set until reset.</summary>
		public void SetTrigger(string name) { _bools[name] = true; }
		public void SetLayerWeight(int layerIndex, float weight) { _layerWeights[layerIndex] = weight; }

		/// <summary>Records the state as the one playing on the layer (-1 = layer 0); the time is not kept.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			_layerStates[layer < 0 ? 0 : layer] = stateName;
		}

		/// <summary>The controller's clips named like the state playing on the layer.</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			List<AnimatorClipInfo> result = new List<AnimatorClipInfo>();
			string state;
			if (_layerStates.TryGetValue(layerIndex, out state) && runtimeAnimatorController != null)
			{
				foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
					if (clip != null && clip.name == state)
						result.Add(new AnimatorClipInfo(clip, 1f));
			}
			return result.ToArray();
		}
	}
}
