/*
 * Drives a loading panel. On each enable it picks a random background color, pattern texture and
 * character sprite, resets transforms, and starts two endless coroutines: one cycles "Loading"
 * through zero to three dots and one swings the character icon back and forth. Each frame,
 * averaged left-stick input drags the icon around the center. PreHide and HidePanel return
 * coroutines callers can yield on. HidePanel scales the background to zero and then deactivates
 * the object, and OnDisable stops every running routine.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelFirstLoad : EvreNix
{
	// Editor vars.
	[SerializeField] private Image			_backgroundImage		= null;
	[SerializeField] private Image[]		_gradientImages			= null;
	[SerializeField] private RawImage		_patternImage			= null;
	[SerializeField] private Image 			_characterIcon			= null;
	[SerializeField] private Sprite[]		_characterIconOptions	= null;
	[SerializeField] private TextMeshProUGUI _text					= null;
	[SerializeField] private Color[]		_colorOptions			= null;
	[SerializeField] private float			_ellipsisWaitTime		= 1f;
	[SerializeField] private Texture2D[] 	_patternTextures		= null;
	[SerializeField] private float 			_scaleTweenTime			= 0.3f;
	[SerializeField] private AnimationCurve _scaleTweenOutCurve		= new AnimationCurve();
	[SerializeField] private float 			_rotateTweenTime		= 0.8f;
	[SerializeField] private float 			_rotateTweenAngle		= 30f;
	[SerializeField] private AnimationCurve _rotateTweenCurve		= new AnimationCurve();
	[SerializeField] private float 			_preHideTime			= 0.5f;
	[SerializeField] private AnimationCurve _preHideCurve			= new AnimationCurve();

	private Vector2 _characterIconInitPos	= Vector2.zero;	
	[SerializeField] private float _maxMoveDistance		= 100f;
	[SerializeField] private float _moveSpeed 			= 5f;
	WaitForSeconds _ellipsisWait;

	private void Awake()
	{
		// Set the initial position of the player character icon for when we 
		// allow the player to drag the character around.
		_characterIconInitPos = _characterIcon.rectTransform.anchoredPosition;
	}

	private void OnEnable()
	{
		// Randomize the color.
		_backgroundImage.color = _colorOptions.Random();

		// Randomize the pattern.
		_patternImage.texture = _patternTextures.Random();
		// The pattern is the background darkened by 0.1 on each RGB channel with alpha kept, e.g.
		// (0.5,0.4,0.3,1) gives (0.4,0.3,0.2,1); PreHideRoutine later fades the background toward
		// this color.
		_patternImage.color = _backgroundImage.color - new Color(0.1f, 0.1f, 0.1f, 0f);

		// Recolor the gradients.
		for (int i = 0; i < _gradientImages.Length; i++)
		{
			_gradientImages[i].color = _patternImage.color;
		}

		// Reset its position to centered.
		_characterIcon.rectTransform.anchoredPosition = Vector2.zero;
		// Scales and rotation are put back because the pre-hide shrink, the scale-out tween and
		// the swing leave them changed from the last showing.
		_characterIcon.transform.localScale = Vector3.one;
		_characterIcon.transform.rotation = Quaternion.identity;
		_text.transform.localScale = Vector3.one;
		_backgroundImage.transform.localScale = Vector3.one;

		// Randomize the character to show.
		_characterIcon.sprite = _characterIconOptions.Random();

		// Setup vars to use for showing the characters.
		_ellipsisWait = new WaitForSeconds(_ellipsisWaitTime);

		// Both routines loop forever; they end only when OnDisable calls StopAllCoroutines.
		StartCoroutine(EllipsisRoutine());
		StartCoroutine(RotateTweenRoutine());
	}

	private IEnumerator EllipsisRoutine()
	{
		// Wait before showing the ellipses.
		bool firstRun = true;
		string displayText = "Loading";
		_text.text = displayText;

		while (true)
		{
			for (int numEllipses = 0; numEllipses < 4; numEllipses++)
			{
				// On the very first cycle the plain "Loading" shows at once; every later state,
				// including the wrap back to no dots, is held for _ellipsisWaitTime, giving four
				// repeating states.
				if (!firstRun || numEllipses > 0)
				{
					yield return _ellipsisWait;
				}
				_text.text = displayText;
				for (int j = 0; j < numEllipses; j++)
				{
					_text.text += ".";
				}
			}
			firstRun = false;
		}
	}

	private IEnumerator RotateTweenRoutine()
	{
		while (true)
		{
			float rotateTweenTimer = 0f;
			while (rotateTweenTimer < _rotateTweenTime)
			{
				// When TimeManager.timeLens is zero or below the unscaled delta is used, so the
				// swing keeps moving even if scaled time stands still.
				rotateTweenTimer += (TimeManager.timeLens <= 0f ? Time.unscaledDeltaTime : Time.deltaTime);
				float alpha = _rotateTweenCurve.Evaluate(rotateTweenTimer / _rotateTweenTime);

				// Calculate tween angle.
				float tweenAngle = Mathf.Lerp(-_rotateTweenAngle, _rotateTweenAngle, alpha);
				// Mathf.Lerp clamps alpha, so with the default 30 degrees a curve output of 0
				// gives -30, 0.5 gives 0 and 1 gives 30; the timer restarts at zero each cycle, so
				// the angle returns to the curve's start value.
				_characterIcon.transform.rotation = Quaternion.Euler(0f, 0f, tweenAngle);
				yield return null;
			}
		}
	}

	private void Update()
	{
		// Calculate input direction.
		int validDevices = 0;
		Vector2 inputDirection = Vector2.zero;
		for(int i = 0; i < InControl.InputManager.Devices.Count; ++i)
		{
			var device = InControl.InputManager.Devices[i];
			if(device.LeftStick.Vector.magnitude > Mathf.Epsilon)
			{
				validDevices++;
				inputDirection += device.LeftStick.Vector;
			}
		}
		// Only sticks pushed past Mathf.Epsilon are counted, so a (1,0) and a (0,1) stick average
		// to (0.5,0.5) and idle pads do not dilute the direction.
		if(validDevices > 0)
		{
			inputDirection = inputDirection / validDevices;
		}

		// Apply a position delta.
		Vector2 goalPosition = Vector2.zero + (inputDirection * _maxMoveDistance);
		// The goal is measured from the panel center; with the default 100 that example gives
		// (50,50), and releasing all sticks sends the icon back to the center.
		Vector2 differenece = goalPosition - _characterIcon.rectTransform.anchoredPosition;
		// The step is capped at the remaining distance so the icon never overshoots; at the goal
		// the difference normalizes to zero and nothing moves.
		Vector2 amountToMove = differenece.normalized * Mathf.Min(differenece.magnitude, _moveSpeed * Time.deltaTime);

		_characterIcon.rectTransform.anchoredPosition += amountToMove;
	}

	/// <summary>
	/// Callers can yield on the returned coroutine until the fade and shrink finish; this routine
	/// uses scaled delta time, unlike the swing and scale-out tweens.
	/// </summary>
	public Coroutine PreHide()
	{
		return StartCoroutine(PreHideRoutine());
	}

	private IEnumerator PreHideRoutine()
	{
		// Cache off a few vars.
		Color startColor = _backgroundImage.color;

		float timer = 0f;
		while (timer < _preHideTime)
		{
			timer += Time.deltaTime;
			float alpha = timer / _preHideTime;

			// Interpolate the background color.
			_backgroundImage.color = Color.Lerp(startColor, _patternImage.color, alpha);

			// Scale down the text and icon.
			Vector3 currentScale = _preHideCurve.Evaluate(alpha) * Vector3.one;
			// alpha runs from 0 to 1, slightly past on the last frame, and _preHideCurve turns it
			// into one uniform scale for both icon and text.
			_characterIcon.transform.localScale = currentScale;
			_text.transform.localScale = currentScale;

			yield return null;
		}
	}

	public Coroutine HidePanel()
	{
		return StartCoroutine(HideRoutine());
	}

	private IEnumerator HideRoutine()
	{
		yield return StartCoroutine(ScaleOutTweenRoutine());
		// Deactivation waits for the scale-out to finish, and it triggers OnDisable, which stops
		// the looping routines.
		gameObject.SetActive(false);
	}

	private IEnumerator ScaleOutTweenRoutine()
	{

		// Cache off some vars.
		Vector3 startScale = Vector3.one;
		Vector3 endScale = Vector3.zero;
		float scaleTweenTimer = 0f;

		// Tween scale out in elastic manner.
		while (scaleTweenTimer < _scaleTweenTime)
		{
			scaleTweenTimer += (TimeManager.timeLens <= 0f ? Time.unscaledDeltaTime : Time.deltaTime);
			float alpha = (scaleTweenTimer / _scaleTweenTime);
			// The curve value is applied unclamped, so values above 1 or below 0 push the
			// background past full size or through zero for a bounce.
			alpha = _scaleTweenOutCurve.Evaluate(alpha);

			// Scale content in bounce way.
			_backgroundImage.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
			yield return null;
		}
	}

	private void OnDisable()
	{
		// Stops the endless ellipsis and swing loops so OnEnable starts fresh copies next time.
		StopAllCoroutines();
	}
}
