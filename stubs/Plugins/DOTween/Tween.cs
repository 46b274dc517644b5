// Stand-in for DOTween's Tween, Tweener, Ease and LoopType: a tween moves a value from its start to
// its end value over its duration with an easing curve, optionally looping, advanced each frame by
// the hidden runner in DOTween.cs. It can be completed, killed, or waited on in a coroutine.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, InCubic, OutCubic }

	public enum LoopType { Restart, Yoyo }

	public abstract class Tween
	{
		private bool _started;
		private bool _killed;
		private bool _complete;
		private float _elapsed;

		public object id;
		public object target;
		public float duration;
		public int loops = 1;
		public LoopType loopType = LoopType.Restart;
		public Ease easeType = Ease.OutQuad;

		/// <summary>False once the tween has been killed (a finished tween is killed too).</summary>
		public bool IsActive() { return !_killed; }

		public bool IsComplete() { return _complete; }

		/// <summary>Removes the tween; with complete it first jumps to its end value.</summary>
		public void Kill(bool complete = false)
		{
			if (_killed)
				return;
			if (complete)
				Complete();
			_killed = true;
			DOTween.Remove(this);
		}

		/// <summary>Jumps to the value at the end of the last loop (no effect with infinite loops) and
		/// ends the tween.</summary>
		public void Complete()
		{
			if (_killed || _complete || loops < 0)
				return;
			StartUp();
			Goto(duration * loops);
			_complete = true;
			Kill();
		}

		/// <summary>Something to yield in a coroutine that waits until the tween completes or is killed.</summary>
		public CustomYieldInstruction WaitForCompletion() { return new WaitForTween(this); }

		/// <summary>Advances the tween by deltaTime seconds (called by the runner each frame).</summary>
		internal void Advance(float deltaTime)
		{
			if (_killed || _complete)
				return;
			StartUp();
			_elapsed += deltaTime;
			if (loops >= 0 && _elapsed >= duration * loops)
			{
				Complete();
				return;
			}
			Goto(_elapsed);
		}

		private void StartUp()
		{
			if (_started)
				return;
			_started = true;
			OnStartUp();
		}

		/// <summary>Applies the value at the given time from the start, across loops.</summary>
		private void Goto(float time)
		{
			if (duration <= 0f)
			{
				Apply(loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? 0f : 1f);
				return;
			}
			int loop = (int)(time / duration);
			float local = time - loop * duration;
			if (loops >= 0 && loop >= loops)
			{
				loop = loops - 1;
				local = duration;
			}
			else if (local <= 0f && loop > 0)
			{
				loop--;
				local = duration;
			}
			float position = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local;
			Apply(Evaluate(easeType, position / duration));
		}

		/// <summary>Reads the start value, the first time the tween runs.</summary>
		protected abstract void OnStartUp();

		/// <summary>Sets the value at the given eased share of the way from start to end.</summary>
		protected abstract void Apply(float easedShare);

		/// <summary>The easing curve: share of the way done at share t of the time.</summary>
		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
				default: return -t * (t - 2f);
			}
		}

		private class WaitForTween : CustomYieldInstruction
		{
			private readonly Tween _tween;

			public WaitForTween(Tween tween) { _tween = tween; }

			public override bool keepWaiting { get { return _tween.IsActive() && !_tween.IsComplete(); } }
		}
	}

	public abstract class Tweener : Tween
	{
		/// <summary>Starts from the given value instead of the one read when the tween first runs;
		/// a newDuration above 0 also replaces the duration.</summary>
		public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1f);
	}
}
