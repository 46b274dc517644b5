// Stand-in for DOTween's DOTween class: creates generic tweens, kills them by target or id, and runs
// every active tween once per frame from UnityEngine.EngineLoop.BeforeUpdate with the scaled frame
// time. Tweens whose target (or id) object has been destroyed, or whose getter or setter throws,
// are killed.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> _tweens = new List<Tween>();
		private static bool _hooked;

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Add(new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, v => v, Vector2.LerpUnclamped));
		}

		/// <summary>Kills the tweens whose target or id is the given object; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween tween in _tweens.ToArray())
			{
				if (tween.IsActive() && (Matches(tween.target, targetOrId) || Matches(tween.id, targetOrId)))
				{
					tween.Kill(complete);
					count++;
				}
			}
			return count;
		}

		private static bool Matches(object a, object b)
		{
			return a != null && (ReferenceEquals(a, b) || a.Equals(b));
		}

		internal static T Add<T>(T tween) where T : Tween
		{
			if (!_hooked)
			{
				EngineLoop.BeforeUpdate += Update;
				_hooked = true;
			}
			_tweens.Add(tween);
			return tween;
		}

		internal static void Remove(Tween tween)
		{
			_tweens.Remove(tween);
		}

		private static void Update()
		{
			foreach (Tween tween in _tweens.ToArray())
			{
				if (IsDestroyed(tween.target) || IsDestroyed(tween.id))
				{
					tween.Kill();
					continue;
				}
				try
				{
					tween.Advance(Time.deltaTime);
				}
				catch (System.Exception e)
				{
					// A failing getter or setter ends that tween only, not the frame.
					Debug.LogException(e);
					tween.Kill();
				}
			}
		}

		private static bool IsDestroyed(object o)
		{
			var unityObject = o as Object;
			return !ReferenceEquals(unityObject, null) && !unityObject;
		}
	}
}
