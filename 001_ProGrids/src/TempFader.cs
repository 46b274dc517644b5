/*
 * Fades a set of renderers to or from invisible by swapping in stipple-shader copies of their
 * materials, animating the _Color alpha and then restoring the original shared materials. Awake
 * caches the renderers, their materials and a total material count. SetInvisible cancels any
 * running fade and returns the new FadeAlpha coroutine so callers can yield on it. Colliders in
 * _disableColliders turn off for every fade and come back only after a fade to full alpha.
 */
using System.Collections;
using UnityEngine;

public class TempFader : EvreNix {
	[SerializeField]
	private float _fadeTime = .6f;
	private static Shader _fadeShader = null;
	private int _numMaterials;
	private Material[][] _defaultMaterials;
	private Material[][] _fadeMaterials;
	private Coroutine _fadeRoutine;

	private Renderer[] _renderers;
	[SerializeField]
	private Collider[] _disableColliders;

	private void Awake() {
		if (!_fadeShader) {
			_fadeShader = Shader.Find("Ocias/Standard (Stipple Transparency)");
		}
		
		_renderers = GetComponentsInChildren<Renderer>();
		// With no renderers below this object, the renderers under its parent are used instead.
		if (_renderers.Length == 0) {
			_renderers = transform.parent.GetComponentsInChildren<Renderer>();
		}
		
		_defaultMaterials = new Material[_renderers.Length][];
		_fadeMaterials = new Material[_renderers.Length][];
		for (int i = 0; i < _renderers.Length; ++i) {
			_defaultMaterials[i] = new Material[_renderers[i].sharedMaterials.Length];
			for (int j = 0; j < _renderers[i].sharedMaterials.Length; ++j) {
				_defaultMaterials[i] = _renderers[i].sharedMaterials;
				_numMaterials++; //Just counting them to make this easy
			}
			_fadeMaterials[i] = new Material[_defaultMaterials[i].Length];
		}
	}
	
	public Coroutine SetInvisible(bool setInvisible, bool instant = false) {
		if (_fadeRoutine != null) {
			StopCoroutine(_fadeRoutine);
		}
		_fadeRoutine = StartCoroutine(setInvisible ? FadeAlpha(0f, instant) : FadeAlpha(1f, instant));
		return _fadeRoutine;
	}

	private IEnumerator FadeAlpha(float targetAlpha, bool instant) {
		for (int i = 0; i < _disableColliders.Length; i++) {
			_disableColliders[i].enabled = false;
		}
		
		if (targetAlpha > 0) {
			for (int i = 0; i < _renderers.Length; ++i) {
				_renderers[i].enabled = true;
			}
		}
		
		// Fade copies are made once, on the first fade, and then kept. Their colors carry over, so
		// a later fade starts from the alpha the last one reached.
		bool hasFadeMaterials = _fadeMaterials[0][0] != null;
		int numMaterials = 0;
		Color[] startColors = new Color[_numMaterials];

		//Make the fade materials
		for (int i = 0; i < _renderers.Length; ++i) {
			for (int j = 0; j < _renderers[i].sharedMaterials.Length; ++j) {
				if (!hasFadeMaterials) {
					_fadeMaterials[i][j] = new Material(_defaultMaterials[i][j]);
					_fadeMaterials[i][j].shader = _fadeShader;
				}
				startColors[numMaterials++] = _fadeMaterials[i][j].GetColor("_Color");
			}
			_renderers[i].materials = _fadeMaterials[i];
		}

		float fadeTimer = instant ? _fadeTime : 0;
		while (fadeTimer <= _fadeTime) {
			fadeTimer += Time.deltaTime;
			float alpha = Mathf.Clamp01(fadeTimer / _fadeTime);
			numMaterials = 0;
			for (int i = 0; i < _fadeMaterials.Length; ++i) {
				for (int j = 0; j < _fadeMaterials[i].Length; ++j) {
					// Both arguments read the same index because the post-increment runs after the
					// first argument is evaluated. startColors is flat and filled in the same
					// renderer-then-material order.
					Color color = Color.Lerp(startColors[numMaterials], startColors[numMaterials++].SetA(targetAlpha), alpha);
					_fadeMaterials[i][j].SetColor("_Color", color);
				}
			}

			yield return null;
		}

		// Fading out ends with the renderers disabled, and fading in turns the colliders back on.
		// In both cases the default materials are restored below.
		if (targetAlpha <= 0f) {		
			for (int i = 0; i < _renderers.Length; ++i) {
				_renderers[i].enabled = false;				
			}
			for (int i = 0; i < _disableColliders.Length; i++) {
				_disableColliders[i].enabled = false;
			}
		} else if (targetAlpha >= 1f) {
			for (int i = 0; i < _disableColliders.Length; i++) {
				_disableColliders[i].enabled = true;
			}
		}
		
		//Switch back to default
		for (int i = 0; i < _renderers.Length; ++i) {
			_renderers[i].sharedMaterials = _defaultMaterials[i];
		}
		_fadeRoutine = null;
	}
	
	protected virtual void OnDisable() {
		StopAllCoroutines();
		_fadeRoutine = null;
	}
}
