// Stand-in for UnityEngine.ParticleSystem with its modules (Main, Emission, Shape, ColorOverLifetime),
// MinMaxCurve, MinMaxGradient, Particle and the ParticleSystem* enums: the system holds its
// settings and play state and the particles it is told to emit or set. Nothing moves or is drawn;
// a non-looping system stops playing once its duration and particle lifetime have passed (game
// time), and a held particle is dropped when its lifetime runs out.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public enum ParticleSystemGradientMode
	{
		Color = 0,
		Gradient = 1,
		TwoColors = 2,
		TwoGradients = 3,
		RandomColor = 4
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		Curve = 1,
		TwoCurves = 2,
		TwoConstants = 3
	}

	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
		Custom = 2
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;
			public float curveMultiplier;
			public AnimationCurve curveMin;
			public AnimationCurve curveMax;

			public MinMaxCurve(float constant) : this()
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMax = constant;
				constantMin = constant;
				curveMultiplier = 1f;
			}

			/// <summary>The largest value the curve can give (used for how long particles live).</summary>
			internal float Max()
			{
				switch (mode)
				{
					case ParticleSystemCurveMode.TwoConstants: return Mathf.Max(constantMin, constantMax);
					case ParticleSystemCurveMode.Curve: return curveMax != null ? MaxOf(curveMax) * curveMultiplier : 0f;
					case ParticleSystemCurveMode.TwoCurves: return Mathf.Max(curveMin != null ? MaxOf(curveMin) : 0f, curveMax != null ? MaxOf(curveMax) : 0f) * curveMultiplier;
					default: return constantMax;
				}
			}

			private static float MaxOf(AnimationCurve curve)
			{
				float max = 0f;
				foreach (Keyframe key in curve.keys)
					max = Mathf.Max(max, key.value);
				return max;
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin;
			public Color colorMax;
			public Gradient gradientMax;

			public MinMaxGradient(Color color) : this()
			{
				mode = ParticleSystemGradientMode.Color;
				colorMin = color;
				colorMax = color;
			}

			public MinMaxGradient(Gradient gradient) : this()
			{
				mode = ParticleSystemGradientMode.Gradient;
				gradientMax = gradient;
			}

			public Color color { get { return colorMax; } set { colorMax = value; } }

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}

		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float startLifetime;
			public float remainingLifetime;
			public float startSize;
			public Color32 startColor;
		}

		public struct MainModule
		{
			internal ParticleSystem m_ParticleSystem;

			internal MainModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }
			public bool loop { get { return m_ParticleSystem._loop; } set { m_ParticleSystem._loop = value; } }
			public MinMaxCurve startDelay { get { return m_ParticleSystem._startDelay; } set { m_ParticleSystem._startDelay = value; } }
			public MinMaxGradient startColor { get { return m_ParticleSystem._startColor; } set { m_ParticleSystem._startColor = value; } }
		}

		public struct EmissionModule
		{
			internal ParticleSystem m_ParticleSystem;

			internal EmissionModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

			public bool enabled { get { return m_ParticleSystem._emissionEnabled; } set { m_ParticleSystem._emissionEnabled = value; } }
		}

		public struct ShapeModule
		{
			internal ParticleSystem m_ParticleSystem;

			internal ShapeModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }
			public Vector3 scale { get { return m_ParticleSystem._shapeScale; } set { m_ParticleSystem._shapeScale = value; } }
		}

		public struct ColorOverLifetimeModule
		{
			internal ParticleSystem m_ParticleSystem;

			internal ColorOverLifetimeModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }
			public MinMaxGradient color { get { return m_ParticleSystem._colorOverLifetime; } set { m_ParticleSystem._colorOverLifetime = value; } }
		}

		private float _duration = 5f;
		private bool _loop = true;
		private MinMaxCurve _startDelay = 0f;
		private MinMaxCurve _startLifetime = 5f;
		private MinMaxCurve _startSize = 1f;
		private MinMaxGradient _startColor = Color.white;
		private float _simulationSpeed = 1f;
		private ParticleSystemSimulationSpace _simulationSpace;
		private int _maxParticles = 1000;
		private bool _emissionEnabled = true;
		private Vector3 _shapeScale = Vector3.one;
		private MinMaxGradient _colorOverLifetime = Color.white;

		private bool _playing;
		private bool _paused;
		private float _playStartTime;
		private readonly List<Particle> _particles = new List<Particle>();
		private readonly List<float> _deathTimes = new List<float>();

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		/// <summary>Playing from Play until Stop; a non-looping system also stops when its run is over.</summary>
		public bool isPlaying
		{
			get
			{
				if (_playing && !_paused && !_loop)
				{
					// Unity stops a non-looping system once its last particle dies. This stub
					// instead stops it after start delay plus duration plus the longest start
					// lifetime, divided by simulation speed, whether or not any particle is still
					// alive. For example, delay 0, duration 5, lifetime 5 and speed 2 give 5
					// seconds of game time.
					float runLength = (_startDelay.Max() + _duration + _startLifetime.Max()) / Mathf.Max(_simulationSpeed, 1e-6f);
					if (Time.time - _playStartTime >= runLength)
						_playing = false;
				}
				return _playing && !_paused;
			}
		}

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (!system._playing || system._paused)
				{
					if (!system._paused)
						system._playStartTime = Time.time;
					system._playing = true;
					system._paused = false;
				}
			}
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system._playing = false;
				system._paused = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
					system.ClearOwn();
			}
		}

		/// <summary>Adds particles at the system's position with its start settings, up to maxParticles.</summary>
		public void Emit(int count)
		{
			DropDeadParticles();
			Color32 color = _startColor.color;
			float lifetime = _startLifetime.Max();
			for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
			{
				// Every particle gets the same spot (the transform's position in World space, the
				// origin otherwise), zero velocity, the longest lifetime and size, and the start
				// colour's colorMax. Unity spreads them over the shape with random start values.
				_particles.Add(new Particle
				{
					position = _simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero,
					startLifetime = lifetime,
					remainingLifetime = lifetime,
					startSize = _startSize.Max(),
					startColor = color
				});
				_deathTimes.Add(Time.time + lifetime);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			// Held particles never move here; only remainingLifetime counts down with game time,
			// whereas Unity advances their positions each frame.
			DropDeadParticles();
			int count = Mathf.Min(particles.Length, _particles.Count);
			for (int i = 0; i < count; i++)
				particles[i] = _particles[i];
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			ClearOwn();
			for (int i = 0; i < size && i < particles.Length && i < _maxParticles; i++)
			{
				if (particles[i].remainingLifetime <= 0f)
					continue;
				_particles.Add(particles[i]);
				_deathTimes.Add(Time.time + particles[i].remainingLifetime);
			}
		}

		private void ClearOwn()
		{
			_particles.Clear();
			_deathTimes.Clear();
		}

		private void DropDeadParticles()
		{
			float now = Time.time;
			for (int i = _particles.Count - 1; i >= 0; i--)
			{
				float remaining = _deathTimes[i] - now;
				if (remaining <= 0f)
				{
					_particles.RemoveAt(i);
					_deathTimes.RemoveAt(i);
				}
				else
				{
					Particle p = _particles[i];
					p.remainingLifetime = remaining;
					_particles[i] = p;
				}
			}
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren)
				return new[] { this };
			List<ParticleSystem> systems = new List<ParticleSystem> { this };
			foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
				if (child != this)
					systems.Add(child);
			return systems;
		}
	}
}
