/*
 * Fades a full-screen mask in and out through the _Color alpha of the image-effect material.
 * OnEnable zeroes the alpha and subscribes to showMaskLens; each evaluation goes through the
 * overloads to Show or Hide. Each of these stops any running fade and starts ShowMaskRoutine
 * toward alpha 1 or 0.
 */
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
public class IndoorMaskEffect : ImageEffectBase {
	[SerializeField]
	private float _showMaskTime = .3f;
	private Coroutine _showMaskRoutine;
	
	public LensManager<bool> showMaskLens = new LensManager<bool>(b => LensUtils.AllTrue(b, false));
	
	private void OnEnable() {
		material.SetColor("_Color", material.GetColor("_Color").SetA(0f));
		showMaskLens.evaluateCallback += OnEvaluateShowMask;
	}

	private void OnPostRender() {
		// Checking the routine keeps drawing during a fade-out after the lens has already gone
		// false.
		if ((bool) showMaskLens || _showMaskRoutine != null) {
			Graphics.Blit(null, material);
		}
	}
	
	private void OnEvaluateShowMask(bool show) {
		OnEvaluateShowMask(show, false);
	}

	private void OnEvaluateShowMask(bool show, bool instant = false) {
		_OnEvaluateShowMask(show, instant);
	}
	
	private void _OnEvaluateShowMask(bool show, bool instant) {
		if (show) {
			Show(instant);
		} else {
			Hide(instant);
		}
	}

	private void Show(bool instant) {
		if (_showMaskRoutine != null) {
			StopCoroutine(_showMaskRoutine);
		}
		_showMaskRoutine = StartCoroutine(ShowMaskRoutine(true, instant));
	}

	private Coroutine Hide(bool instant) {
		if (_showMaskRoutine != null) {
			StopCoroutine(_showMaskRoutine);
		}
		_showMaskRoutine = StartCoroutine(ShowMaskRoutine(false, instant));
		return _showMaskRoutine;
	}

	private IEnumerator ShowMaskRoutine(bool showMask, bool instant) {
		// The fade starts from the current color, so an interrupted fade reverses from its partial
		// alpha.
		var startColor = material.GetColor("_Color");
		var endColor = startColor.SetA(showMask ? 1f : 0f);
		// Instant starts the timer at the full time, so one step pushes alpha past 1 and Lerp
		// clamps to the end color. With .3s and .1s steps, alpha goes .33, .67, 1, then 1.33
		// (clamped) before the loop exits.
		float timer = instant ? _showMaskTime : 0f;
		while (timer <= _showMaskTime) {
			timer += Time.deltaTime;
			float alpha = timer / _showMaskTime;
			material.SetColor("_Color", Color.Lerp(startColor, endColor, alpha));
			yield return null;
		}
		_showMaskRoutine = null;
	}
	
	protected override void OnDisable() {
		base.OnDisable();
		showMaskLens.evaluateCallback -= OnEvaluateShowMask;
	}
}
