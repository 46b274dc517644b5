using System.Collections;
using UnityEngine;

/// <summary>
/// Scales its transform along a curve. The tween's alpha runs from 0 to 1 when played forward and
/// back from 1 to 0 when played backward; the local scale is the scale the object started with
/// times the curve's value at alpha. Runs on unscaled time unless told otherwise, so it also plays
/// while the game is paused.
/// </summary>
public class ScaleTween : EvreNix
{
	[SerializeField] private AnimationCurve _scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	[SerializeField] private float _tweenTime = 0.3f;
	[SerializeField] private bool _useUnscaledTime = true;

	private bool _initialized;
	private Vector3 _defaultScale = Vector3.one;
	private float _alpha;
	private Coroutine _tweenRoutine;

	private void Awake()
	{
		Initialize();
	}

	/// <summary>
	/// A GameObject switched off stops the routine without telling it, so it is forgotten here.
	/// </summary>
	private void OnDisable()
	{
		_tweenRoutine = null;
	}

	/// <summary>
	/// Plays toward alpha 1 (forward) or 0 (backward), from the current alpha or, with restart,
	/// from the other end. The returned coroutine can be yielded to wait for the end. When already
	/// at the end, or on an inactive GameObject, the end state is applied at once and null is
	/// returned.
	/// </summary>
	public Coroutine Play(bool playingForward = true, bool restart = false)
	{
		Initialize();
		Stop();

		if (restart)
		{
			_alpha = playingForward ? 0f : 1f;
		}

		float targetAlpha = playingForward ? 1f : 0f;
		// Already at the end, or unable to run a coroutine: the end state is applied at once.
		if (_alpha == targetAlpha || !gameObject.activeInHierarchy)
		{
			_alpha = targetAlpha;
			ApplyScale();
			return null;
		}

		// The routine yields before it can finish, so it is still running when stored here.
		_tweenRoutine = StartCoroutine(TweenRoutine(targetAlpha));
		return _tweenRoutine;
	}

	public bool IsRunning()
	{
		return _tweenRoutine != null;
	}

	/// <summary>
	/// Seconds a play from one end to the other takes.
	/// </summary>
	public float GetTweenTime()
	{
		return _tweenTime;
	}

	/// <summary>
	/// Stops any play and jumps to the given alpha (clamped to [0, 1]), e.g. 0 to start hidden
	/// before a forward play.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		Initialize();
		Stop();
		_alpha = Mathf.Clamp01(alpha);
		ApplyScale();
	}

	/// <summary>
	/// Stops any play and puts back the scale the object started with; the next play without
	/// restart starts from alpha 0.
	/// </summary>
	public void ResetToDefault()
	{
		Initialize();
		Stop();
		_alpha = 0f;
		transform.localScale = _defaultScale;
	}

	/// <summary>
	/// The default scale is read once, on first use or Awake, whichever comes first.
	/// </summary>
	private void Initialize()
	{
		if (!_initialized)
		{
			_defaultScale = transform.localScale;
			_initialized = true;
		}
	}

	private void Stop()
	{
		if (_tweenRoutine != null)
		{
			StopCoroutine(_tweenRoutine);
			_tweenRoutine = null;
		}
	}

	private void ApplyScale()
	{
		transform.localScale = _defaultScale * _scaleCurve.Evaluate(_alpha);
	}

	private IEnumerator TweenRoutine(float targetAlpha)
	{
		ApplyScale();
		while (_alpha != targetAlpha)
		{
			yield return null;

			float deltaTime = _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			// A tween time of zero or less finishes on the first step.
			float step = _tweenTime > 0f ? deltaTime / _tweenTime : 1f;
			_alpha = Mathf.MoveTowards(_alpha, targetAlpha, step);
			ApplyScale();
		}

		_tweenRoutine = null;
	}
}
