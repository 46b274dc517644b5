// Stand-in for DOTween's shortcut and settings extension methods: DOMove, DOScale, DORotate,
// DOLocalRotate (Transform), DOColor (UI Graphic, so also TextMeshPro texts), and SetEase,
// SetLoops, SetId on any tween.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>
		/// DOTween's DOMove also takes an optional snapping flag that rounds to whole values; this
		/// stub has no such parameter.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
		{
			var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.position, v => target.position = v, endValue, duration, v => v, Vector3.LerpUnclamped);
			tween.target = target;
			return DOTween.Add(tween);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, v => v, Vector3.LerpUnclamped);
			tween.target = target;
			return DOTween.Add(tween);
		}

		/// <summary>Turns to the given euler angles by the shortest way.</summary>
		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration)
		{
			// DOTween's DORotate and DOLocalRotate take a RotateMode that defaults to the shortest
			// way; this stub has no mode parameter, so every rotation it makes goes the shortest
			// way.
			var tween = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.rotation, q => target.rotation = q, endValue, duration, q => q.eulerAngles, SlerpEuler);
			tween.target = target;
			return DOTween.Add(tween);
		}

		/// <summary>Turns to the given local euler angles by the shortest way.</summary>
		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			var tween = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.localRotation, q => target.localRotation = q, endValue, duration, q => q.eulerAngles, SlerpEuler);
			tween.target = target;
			return DOTween.Add(tween);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			var tween = new TweenerCore<Color, Color, ColorOptions>(() => target.color, c => target.color = c, endValue, duration, c => c, Color.LerpUnclamped);
			tween.target = target;
			return DOTween.Add(tween);
		}

		private static Quaternion SlerpEuler(Vector3 from, Vector3 to, float t)
		{
			return Quaternion.SlerpUnclamped(Quaternion.Euler(from), Quaternion.Euler(to), t);
		}

		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.easeType = ease;
			return tween;
		}

		/// <summary>Loops the tween; -1 loops for good.</summary>
		public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			tween.loops = loops == 0 ? 1 : loops;
			tween.loopType = loopType;
			return tween;
		}

		public static T SetId<T>(this T tween, object id) where T : Tween
		{
			tween.id = id;
			return tween;
		}
	}
}
