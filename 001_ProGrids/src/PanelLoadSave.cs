/*
 * Shows a loading or saving overlay that animates while a scene loads. Enabling the panel picks a
 * random background colour, pattern and character sprite, blocks pausing, and starts an ellipsis
 * text loop, a rocking rotation and the scale-in show. Each frame, Update eases the icon toward an
 * offset taken from the averaged left sticks. LoadSceneRoutine loads the next scene in the
 * background with activation held back, plays PreHide, and only then activates the scene.
 * Disabling the panel lifts the pause block and stops every coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using InControl;

public class PanelLoadSave : PanelBase
{
	public enum OpenMode { Load, Save };

	[SerializeField] private Image _backgroundImage = null;
	[SerializeField] private Image[] _gradientImages = null;
	[SerializeField] private RawImage _patternImage = null;
	[SerializeField] private TextMeshProUGUI _saveLoadText = null;
	[SerializeField] private Image _characterIcon = null;
	[SerializeField] private Sprite[] _characterIconOptions = null;
	[SerializeField] private Color[] _colorOptions = null;

	private WaitForSeconds _ellipsisWait = null;
	private Coroutine _preHideRoutine = null;
	private string _displayText = "Saving";

	[Header("General")]
	[SerializeField] private float _ellipsisWaitTime = 1f;

	[Header("Scale Tween")]
	[SerializeField] private float _scaleTweenTime = 0.3f;
	[SerializeField] [FormerlySerializedAs("_scaleTweenCurve")] private AnimationCurve _scaleTweenInCurve = new AnimationCurve();
	[SerializeField] private AnimationCurve _scaleTweenOutCurve = new AnimationCurve();

	[Header("Rotate Tween")]
	[SerializeField] private float _rotateTweenTime = 0.8f;
	[SerializeField] private float _rotateTweenAngle = 30f;
	[SerializeField] private AnimationCurve _rotateTweenCurve = new AnimationCurve();

	[Header("Move")]
	private Vector2 _characterIconInitPos = Vector2.zero;

	[Header("Pre Hide")]
	[SerializeField] private float _preHideTime = 0.5f;
    [SerializeField] private AnimationCurve _preHideCurve = new AnimationCurve();

	[Header("Misc")]
	[SerializeField] private float _maxMoveDistance = 150f;
	[SerializeField] private float _moveSpeed = 800f;

	#region General

	private void Awake()
	{
		// Captured once, so Update always offsets from this rest position rather than from
		// wherever the icon drifted.
		_characterIconInitPos = _characterIcon.rectTransform.anchoredPosition;
	}

	private void OnEnable()
	{
		_backgroundImage.color = _colorOptions.Random();
		_patternImage.texture = Tweakables.UI.patternTextures.Random();
		// The pattern is the background darkened by 0.1 per RGB channel with alpha kept, and the
		// gradients share that tint.
		_patternImage.color = _backgroundImage.color - new Color(0.1f, 0.1f, 0.1f, 0f);
		for (int i = 0; i < _gradientImages.Length; i++)
		{
			_gradientImages[i].color = _patternImage.color;
		}
		_saveLoadText.transform.localScale = Vector3.one;
		_characterIcon.transform.localScale = Vector3.one;
		_characterIcon.transform.rotation = Quaternion.identity;
		_characterIcon.sprite = _characterIconOptions.Random();
		// Built once per enable and reused by every wait in EllipsisRoutine.
		_ellipsisWait = new WaitForSeconds(_ellipsisWaitTime);
		// The request uses this panel as its context so that OnDisable can remove it.
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
		StartCoroutine(EllipsisRoutine());
		StartCoroutine(RotateTweenRoutine());
		this.Show();
	}

	private void Update()
	{
		// Only sticks beyond epsilon are averaged, so idle devices don't dilute input: one stick
		// at (1,0) plus an idle one gives (1,0), a target 150 units to the right.
		int avgCount = 0;
		Vector2 stickSum = Vector2.zero;
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			InputDevice controller = InputManager.Devices[i];
			if (controller.LeftStick.Vector.magnitude > Mathf.Epsilon)
			{
				avgCount++;
				stickSum += controller.LeftStick.Vector;
			}
		}
		if (avgCount > 0)
		{
			stickSum /= avgCount;
		}

		Vector2 desiredPos = _characterIconInitPos + (stickSum * _maxMoveDistance);
		Vector2 stepVector = desiredPos - _characterIcon.rectTransform.anchoredPosition;
		// The step is capped at _moveSpeed times the unscaled delta, so the icon moves even while
		// time is paused. At 800 and 0.016s the cap is 12.8 units; a 5-unit gap closes exactly
		// with no overshoot, and a zero gap normalizes to zero.
		Vector2 finalAnchorPos = stepVector.normalized * Mathf.Min(stepVector.magnitude, _moveSpeed * Time.unscaledDeltaTime);
		_characterIcon.rectTransform.anchoredPosition += finalAnchorPos;
	}

	public Coroutine LoadScene(GameScenes scene, UnityEngine.SceneManagement.LoadSceneMode mode = UnityEngine.SceneManagement.LoadSceneMode.Single)
	{
		return StartCoroutine(LoadSceneRoutine(scene, mode));
	}

	private IEnumerator LoadSceneRoutine(GameScenes nextScene, UnityEngine.SceneManagement.LoadSceneMode mode)
	{
		CameraManager.ClearSettings();

		ObjectPool.RecycleAll();
		Resources.UnloadUnusedAssets();

		string nextSceneName = nextScene.ToString();
		// If the requested scene matches the active scene string, that scene is unloaded first so
		// it can be loaded fresh.
		if (nextSceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().ToString())
		{
			Debug.Log(nextSceneName);
			yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(nextSceneName);
		}

		AsyncOperation loadScene = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(nextSceneName, mode);
		// While activation is held, load progress stops at 0.9, so this loop waits until the scene
		// is ready but not yet shown.
		loadScene.allowSceneActivation = false;
		while (loadScene.progress < 0.9f)
			yield return null;
		// The pre-hide plays over the old scene before activation, and collection runs while the
		// screen is covered.
		yield return PreHide();
		System.GC.Collect();
		loadScene.allowSceneActivation = true;
		yield return loadScene;
	}

	public Coroutine Open(OpenMode openMode)
	{
		// Activating runs OnEnable, which starts the show. The show coroutine is returned while it
		// still runs so callers can yield on it; otherwise the result is null.
		gameObject.SetActive(true);
		if (openMode == OpenMode.Load)
			_displayText = "Loading";
		else
			_displayText = "Saving";
		_saveLoadText.text = LocUtils.Translate(_displayText);
		if (_showRoutine != null)
		{
			return _showRoutine;
		}
		else
		{
			return null;
		}
	}

	public override IEnumerator ShowRoutine()
	{
		yield return StartCoroutine(ScaleTweenRoutine(true));
		// Cleared once the tween ends, so Open returns null afterwards.
		_showRoutine = null;
	}

	public override IEnumerator HideRoutine()
	{
		// A fixed half-second real-time pause before the scale-out; deactivating at the end
		// triggers OnDisable.
		yield return new WaitForSecondsRealtime(0.50f);
		yield return StartCoroutine(ScaleTweenRoutine(false));
		gameObject.SetActive(false);
		_showRoutine = null;
	}

	public Coroutine PreHide()
	{
		_preHideRoutine = StartCoroutine(PreHideRoutine());
		return _preHideRoutine;
	}
	private IEnumerator PreHideRoutine()
    {
		Color startColor = _backgroundImage.color;
		float timer = 0f;
		while (timer < _preHideTime)
		{
			// When timeLens is zero or below, unscaled time keeps the animation moving while game
			// time is stopped.
			timer += (TimeManager.timeLens <= 0f ? Time.unscaledDeltaTime : Time.deltaTime);
			// On the last frame alpha can pass 1; Color.Lerp clamps it.
			float alpha = timer / _preHideTime;
			_backgroundImage.color = Color.Lerp(startColor, _patternImage.color, alpha);
			Vector3 currentScale = (_preHideCurve.Evaluate(alpha) * Vector3.one);
            _characterIcon.transform.localScale = currentScale;
			_saveLoadText.transform.localScale = currentScale;
			yield return null;
		}
		_preHideRoutine = null;
	}

	#endregion General

	#region Coroutines

	private IEnumerator EllipsisRoutine()
	{
		bool firstRun = true;
		_saveLoadText.text = LocUtils.Translate(_displayText);
		while(true)
		{
			// Each pass shows zero to three dots, one step per wait. Only the very first zero-dot
			// step skips the wait, because the text was just set above.
			for (int i = 0; i < 4; i++)
			{
				if (!firstRun || i > 0)
				{
					yield return _ellipsisWait;
				}
				_saveLoadText.text = LocUtils.Translate(_displayText);
				for (int k = 0; k < i; k++)
				{
					_saveLoadText.text += ".";
				}
			}
			firstRun = false;
		}
	}

	private IEnumerator RotateTweenRoutine()
	{
		while(true)
		{
			float rotateTweenTimer = 0f;
			while (rotateTweenTimer < _rotateTweenTime)
			{
				rotateTweenTimer += (TimeManager.timeLens <= 0f ? Time.unscaledDeltaTime : Time.deltaTime);
				float alpha = _rotateTweenCurve.Evaluate(rotateTweenTimer / _rotateTweenTime);
				// A curve output of 0 maps to the negative angle and 1 to the positive one, so 30
				// sweeps -30 to 30 degrees every 0.8 seconds before the timer restarts.
				float tweenAngle = Mathf.Lerp(-_rotateTweenAngle, _rotateTweenAngle, alpha);
				_characterIcon.transform.rotation = Quaternion.Euler(0f, 0f, tweenAngle);
				yield return null;
			}
		}
	}

	private IEnumerator ScaleTweenRoutine(bool scaleIn)
	{
		Vector3 startScale = (scaleIn ? Vector3.zero : Vector3.one);
		Vector3 endScale = (scaleIn ? Vector3.one : Vector3.zero);
		float scaleTweenTimer = 0f;
		while (scaleTweenTimer < _scaleTweenTime)
		{
			scaleTweenTimer += (TimeManager.timeLens <= 0f ? Time.unscaledDeltaTime : Time.deltaTime);
			float alpha = scaleTweenTimer / _scaleTweenTime;
			if (scaleIn)
			{
				alpha = _scaleTweenInCurve.Evaluate(alpha);
            }
			else
			{
				alpha = _scaleTweenOutCurve.Evaluate(alpha);
			}
			// Unclamped, so curve values above 1 scale past full size for an overshoot effect.
			_backgroundImage.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
			yield return null;
		}
	}
	#endregion Coroutines

	private void OnDisable()
	{
        // StopAllCoroutines ends routines before they clear their own references, so both are
        // reset here.
        _showRoutine = null;
        _preHideRoutine = null;
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);

        StopAllCoroutines();
    }
}
