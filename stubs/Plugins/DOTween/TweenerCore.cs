// Stand-in for DOTween's TweenerCore<T1,T2,TPlugOptions> and the getter/setter delegates
// (DG.Tweening.Core) and its plug-in option structs (DG.Tweening.Plugins.Options): the typed tweener
// that reads its start value through the getter and writes each step through the setter. T1 is the
// type read and written, T2 the type of the start/end values (Vector3 euler angles for rotations).
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		public T2 startValue;
		public T2 endValue;
		public DOGetter<T1> getter;
		public DOSetter<T1> setter;
		private readonly Func<T1, T2> _read;
		private readonly Func<T2, T2, float, T1> _lerp;
		private bool _hasStartValue;

		internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2> read, Func<T2, T2, float, T1> lerp)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			_read = read;
			_lerp = lerp;
		}

		public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
		{
			startValue = (T2)newStartValue;
			_hasStartValue = true;
			if (newDuration > 0f)
				duration = newDuration;
			return this;
		}

		protected override void OnStartUp()
		{
			if (!_hasStartValue)
				startValue = _read(getter());
			_hasStartValue = true;
		}

		protected override void Apply(float easedShare)
		{
			setter(_lerp(startValue, endValue, easedShare));
		}
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct VectorOptions { }

	public struct ColorOptions { }

	public struct QuaternionOptions { }
}
