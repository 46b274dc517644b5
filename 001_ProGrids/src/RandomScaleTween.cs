/*
 * Makes an object pulse its uniform scale back and forth between two randomly chosen sizes,
 * forever. Awake picks both end sizes and one duration, then starts a coroutine that eases from
 * one end to the other and swaps the ends after each pass.
 */
using System.Collections;
using UnityEngine;

public class RandomScaleTween : EvreNix
{
	float _scaleTime;

	[SerializeField]
	FloatRange _relativeScaleRange = new FloatRange(0.5f, 2f);
	FloatRange _scaleRange = new FloatRange(0f, 1f);
	[SerializeField]
	AnimationCurve _scaleCurve = new AnimationCurve();
	[SerializeField]
	FloatRange _scaleTimeRange = new FloatRange(0.3f, 2f);



	void Awake()
	{
		// Each end is the current x scale times its own random factor, so min can end up larger
		// than max. For example, x = 1 with factors 0.8 and 1.5 gives ends of 0.8 and 1.5.
		_scaleRange.min = transform.localScale.x * _relativeScaleRange.Random;
		_scaleRange.max = transform.localScale.x * _relativeScaleRange.Random;
		_scaleTime = _scaleTimeRange.Random;

		StartCoroutine(ScaleRoutine());
	}

	IEnumerator ScaleRoutine()
	{
		while (true)
		{
			float timer = 0f;
			while (timer < _scaleTime)
			{
				yield return null;

				timer += Time.deltaTime;
				float scaleAlpha = _scaleCurve.Evaluate(timer / _scaleTime);
				transform.localScale = Vector3.one * _scaleRange.Lerp(scaleAlpha);
			}

			// swap
			float temp = _scaleRange.min;
			_scaleRange.min = _scaleRange.max;
			_scaleRange.max = temp;
		}
	}
}
