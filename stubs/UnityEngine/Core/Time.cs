// Stand-in for UnityEngine.Time: frame and fixed-step clocks driven only by EngineLoop.RunFrame, never by the wall clock.
using System;

namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time, s_UnscaledTime, s_Realtime, s_FixedTime;
		static float s_DeltaTime, s_UnscaledDeltaTime;
		static float s_FixedDeltaTime = 0.02f, s_TimeScale = 1f, s_MaximumDeltaTime = 1f / 3f;
		static int s_FrameCount;

		/// <summary>Scaled game time; inside FixedUpdate it is the fixed-step time, as in Unity.</summary>
		public static float time { get { return (float)(EngineLoop.s_InFixed ? s_FixedTime : s_Time); } }

		/// <summary>Scaled frame step (clamped by maximumDeltaTime); inside FixedUpdate it is fixedDeltaTime.</summary>
		public static float deltaTime { get { return EngineLoop.s_InFixed ? s_FixedDeltaTime : s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = Math.Max(0.0001f, value); } }
		public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Math.Max(0f, value); } }
		public static float maximumDeltaTime { get { return s_MaximumDeltaTime; } set { s_MaximumDeltaTime = value; } }

		/// <summary>Sum of the unscaled frame steps given to EngineLoop.RunFrame.</summary>
		public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
		public static int frameCount { get { return s_FrameCount; } }

		internal static void BeginFrame(float unscaledDelta)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = unscaledDelta;
			s_UnscaledTime += unscaledDelta;
			s_Realtime += unscaledDelta;
			s_DeltaTime = Math.Min(unscaledDelta, s_MaximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		internal static void ResetInternal()
		{
			s_Time = s_UnscaledTime = s_Realtime = s_FixedTime = 0.0;
			s_DeltaTime = s_UnscaledDeltaTime = 0f;
			s_FixedDeltaTime = 0.02f;
			s_TimeScale = 1f;
			s_MaximumDeltaTime = 1f / 3f;
			s_FrameCount = 0;
		}
	}
}
