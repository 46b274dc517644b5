/*
 * Rocks a transform about a fixed axis by an angle shaped by an AnimationCurve, driven by a
 * coroutine over a set duration. Play restarts the coroutine, forward or in reverse. The routine
 * fires ShakeEvent at the start of each cycle and can then pause and loop. SetAlpha can also be
 * called directly to pose the transform at a given progress.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class ShakeTween : EvreNix
{
	[SerializeField] bool _playOnEnable = false;
	[SerializeField] float _tweenTime = 1f;
	public float GetTweenTime() { return _tweenTime; }
	[SerializeField] Vector3 _initEulers = Vector3.zero;
	[SerializeField] Vector3 _shakeAxis = Vector3.forward;
	[SerializeField] float _shakeAngle = 12f;
	[SerializeField] AnimationCurve _shakeCurve = new AnimationCurve();
	[SerializeField] bool _loop = false;
	[SerializeField] float _pauseTime = 0f;
	[SerializeField] UnityEvent ShakeEvent;

	public bool IsRunning()
	{
		return _playRoutine != null;
	}

	void OnEnable()
	{
		if ( _playOnEnable )
		{
			_playRoutine = StartCoroutine( this.PlayRoutine( true ) );
		}
	}

	public void ResetToDefault()
	{
		transform.localEulerAngles = _initEulers;
	}

	public void SetAlpha( float alpha )
	{
		alpha = _shakeCurve.Evaluate( alpha );
		// The shake is applied on top of the rest pose: a curve value of 0.5 with a 12-degree
		// angle turns the transform 6 degrees about _shakeAxis away from _initEulers.
		transform.localRotation = Quaternion.Euler( _initEulers ) * Quaternion.AngleAxis( _shakeAngle * alpha, _shakeAxis );
	}

	Coroutine _playRoutine;
	public Coroutine Play( bool forward = true )
	{
		if ( _playRoutine != null )
		{
			StopCoroutine( _playRoutine );
		}
		_playRoutine = StartCoroutine( this.PlayRoutine( forward ) );
		return _playRoutine;
	}

	public void Stop()
	{
		if ( _playRoutine != null )
		{
			StopCoroutine( _playRoutine );
		}
	}

	IEnumerator PlayRoutine( bool forward )
	{
		do
		{
			ShakeEvent.Invoke();
			float tweenTimer = 0f;
			while ( tweenTimer < _tweenTime )
			{
				tweenTimer += Time.deltaTime;
				// Progress runs from 0 to 1 over _tweenTime. With 1 second and 0.25-second frames,
				// alpha is 0.25, 0.5, 0.75 and 1, or 0.75 down to 0 in reverse. A zero _tweenTime
				// skips this loop entirely, and Clamp01 absorbs the overshoot of the last frame.
				float alpha = tweenTimer / _tweenTime;
				if ( forward == false )
				{
					alpha = 1f - alpha;
				}
				this.SetAlpha( Mathf.Clamp01( alpha ) );
				yield return null;
			}
			float pauseTimer = 0f;
			while ( pauseTimer < _pauseTime )
			{
				pauseTimer += Time.deltaTime;
				yield return null;
			}
		}
		while ( _loop );

		// Cleared here when the routine runs to completion; IsRunning reads this reference.
		_playRoutine = null;
	}
}
