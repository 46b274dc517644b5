// Stand-in for the Post-processing Stack v1 (UnityEngine.PostProcessing): the behaviour and its
// profile hold which effects are on and their settings; no image is processed.

namespace UnityEngine.PostProcessing
{
	public abstract class PostProcessingModel
	{
		public bool enabled { get; set; }
	}

	public class AntialiasingModel : PostProcessingModel
	{
		public enum Method
		{
			Fxaa = 0,
			Taa = 1
		}

		public enum FxaaPreset
		{
			ExtremePerformance = 0,
			Performance = 1,
			Default = 2,
			Quality = 3,
			ExtremeQuality = 4
		}

		public struct FxaaSettings
		{
			public FxaaPreset preset;
		}

		public struct Settings
		{
			public Method method;
			public FxaaSettings fxaaSettings;
		}

		public Settings settings { get; set; } = new Settings { method = Method.Fxaa, fxaaSettings = new FxaaSettings { preset = FxaaPreset.Default } };
	}

	public class BloomModel : PostProcessingModel
	{
	}

	public class ColorGradingModel : PostProcessingModel
	{
	}

	public class VignetteModel : PostProcessingModel
	{
	}

	public class PostProcessingProfile : ScriptableObject
	{
		public AntialiasingModel antialiasing = new AntialiasingModel();
		public BloomModel bloom = new BloomModel();
		public ColorGradingModel colorGrading = new ColorGradingModel();
		public VignetteModel vignette = new VignetteModel();
	}

	/// <summary>Sits on a camera and would apply its profile's effects after rendering.</summary>
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}
