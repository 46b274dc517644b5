/*
 * Shows a pane that animates the unlock XP meter, hands over to the unlock-reward state each time
 * the meter fills, and waits for any button before sliding out. GiveUnlockXP activates the panel,
 * so OnEnable resets the fill and text from the save; it then runs ShowRoutine through
 * GiveUnlockXPRoutine and deactivates the panel when that ends. ShowRoutine feeds _experienceToAdd
 * into the save a chunk at a time and animates one meter fill per chunk, choosing the sound clip
 * and the duration from the fill. OnDisable clears leftover XP and drops this panel's lens
 * requests.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using InControl;
using XInputDotNetPure;

using TMPro;

public class PanelUnlockProgress : PanelBase
{
	[SerializeField] RectTransform _paneRect;
	[SerializeField] RectTransform _progressContainer;
	[SerializeField] RectTransform _finishedContainer;

	[SerializeField] private RectTransform _progressContainerTweenOut;
	[SerializeField] private RectTransform _progressContainerTweenIn;
	[SerializeField] private ScaleTween _continueTween;

	[SerializeField] Image _progressFill;
	[SerializeField] AnimationCurve _progressFillCurve = new AnimationCurve();

	[SerializeField] AudioClip[] _fillMeterClips;
	[SerializeField] GameSound[] _fillMeterSounds;
	[SerializeField] AnimationCurve _fillTimeScaleCurve = new AnimationCurve();

	[SerializeField] TextMeshProUGUI[] _progressTexts;

	[SerializeField] private float _showBarTime = 0.3f;

	private Coroutine _giveXPRoutine = null;
	/// <summary>
	/// XP not yet applied; ShowRoutine replaces it with what AddUnlockXP returns and loops while it
	/// is above zero.
	/// </summary>
	private int _experienceToAdd;

	void OnEnable ()
	{
		UIManager.RefreshPlatformIcons(this, null);

		// Reset everything in OnEnable that was modded in OnDisable.
		_continueTween.SetAlpha(0);
		// The meter starts at the saved ratio, so each animation continues from the stored
		// progress.
		_progressFill.fillAmount = PlatformServices.GetGameSave().GetCurrentXPRatio();
		ShowCurrentXP();
	}

	public UnityEngine.Coroutine GiveUnlockXP(int experience)
	{
		// Activating first is required, since Unity cannot start a coroutine on an inactive
		// object.
		gameObject.SetActive(true);
		_giveXPRoutine = StartCoroutine(GiveUnlockXPRoutine(experience));
		return _giveXPRoutine;
	}

	private IEnumerator GiveUnlockXPRoutine(int experience)
	{
		_experienceToAdd = experience;
		_showRoutine = StartCoroutine(ShowRoutine());
		yield return _showRoutine;
		gameObject.SetActive(false);
		_giveXPRoutine = null;
	}

	public override IEnumerator ShowRoutine()
	{
		// Figure out if we've unlocked everything
		bool everythingUnlocked = !PlatformServices.GetGameSave().HasNextUnlock(false);
		// When nothing is left to unlock, only the finished container shows and the XP loop is
		// skipped.
		_progressContainer.gameObject.SetActive(!everythingUnlocked);
		_finishedContainer.gameObject.SetActive(everythingUnlocked);

		// Tween in the pane
		yield return StartCoroutine(ShowPaneRoutine(true));

		if(!everythingUnlocked)
		{
			while(_experienceToAdd > 0)
			{
				// Save the current value to determine fill length
				_experienceToAdd = PlatformServices.GetGameSave().AddUnlockXP(_experienceToAdd);
				float startFill = _progressFill.fillAmount;
				float targetFill = PlatformServices.GetGameSave().GetCurrentXPRatio();
				// A ratio of zero after adding XP is treated as a wrapped meter: the target
				// becomes a full bar and the reward path runs.
				bool fillMeter = Mathf.Abs(targetFill) < Mathf.Epsilon;
				if(fillMeter)
				{
					targetFill = 1;
				}

				// Determine which clip to use
				GameSound fillEvent = GameSound.NONE;
				AudioClip fillClip = null;
				for(int i = 0; i < _fillMeterClips.Length; i++)
				{
					// Picks the first clip whose threshold i/(n-1) covers the target; with 3 clips
					// the thresholds are 0, 0.5 and 1, so 0.6 picks clip 2. _fillMeterSounds must
					// be at least as long as _fillMeterClips.
					if(targetFill <= (float)i / (float)(_fillMeterClips.Length - 1))
					{
						fillClip = _fillMeterClips[i];
						fillEvent = _fillMeterSounds[i];
						break;
					}
				}
				if(fillClip == null)
				{
					Debug.LogWarning("Start Fill: " + startFill + ", Target Fill: " + targetFill);
					fillClip = _fillMeterClips[0];
					fillEvent = _fillMeterSounds[0];
				}

				// Don't let it go too slow if getting tons of xp
				float progressFillTime = 1.0f;
				// The gain is measured against half a bar: a gain of 0.25 reads the curve at 0.5,
				// and any gain of 0.5 or more reads it at 1.
				progressFillTime = fillClip.length * _fillTimeScaleCurve.Evaluate(Mathf.Clamp01((targetFill - startFill) / 0.5f));

				// Do the fill of the meter
				GameSounds.PostEvent2D(fillEvent, Fabric.EventAction.PlaySound);
				// Seeking by clip length minus fill time makes the sound end with the meter; a 2 s
				// clip with a 1.5 s fill seeks 0.5 s in.
				GameSounds.PostEvent2D(fillEvent, Fabric.EventAction.SeekSound, fillClip.length - progressFillTime); // Skip past the beginning of the sound
				float timer = 0.0f;
				while(timer < progressFillTime)
				{
					timer += Time.deltaTime;
					float alpha = _progressFillCurve.Evaluate(timer / progressFillTime);
					_progressFill.fillAmount = Mathf.Lerp(startFill, targetFill, alpha);
					ShowCurrentXP();
					yield return null;
				}

				if(fillMeter)
				{
					GameSounds.PostEvent2D(GameSound.SFX_UI_MeterStop_Filled);
					UIManager.GetPanel<PanelUnlockReward>().SetUnlockStepStartTime(Time.realtimeSinceStartup);
					yield return new WaitForSeconds(0.2f);
					yield return StartCoroutine(ShowPaneRoutine(false));
					GameManager.GSM.PushGameState<GameStateUnlockReward>(null);
					// Polls each frame until the pushed reward state is no longer active.
					while(GameManager.GSM.IsStateActive(GameStateType.UnlockReward))
					{
						yield return null;
					}
					if(PlatformServices.GetGameSave().HasNextUnlock(false))
					{
						// Set back to 0 and pop back in
						_progressFill.fillAmount = 0;
						ShowCurrentXP();
						yield return StartCoroutine(ShowPaneRoutine(true));
					}
					else
					{
						// We've finished
						_progressContainer.gameObject.SetActive(false);
						_finishedContainer.gameObject.SetActive(true);
						yield return StartCoroutine(ShowPaneRoutine(true));
						// Leaves the loop with any remaining XP unapplied; OnDisable later resets
						// it.
						break;
					}
				}
			}
		}

		GameSounds.PostEvent2D(GameSound.SFX_UI_MeterStop_Unfilled);

		// Wait until we can click to continue
		yield return _continueTween.Play(true);
		// Any button on the active device continues.
		while(!InputManager.ActiveDevice.AnyButtonWasPressed)
		{
			yield return null;
		}

		yield return StartCoroutine(ShowPaneRoutine(false));
		_showRoutine = null;
	}

	private void ShowCurrentXP()
	{
		int progressMax = PlatformServices.GetGameSave().GetRequiredXP();
		int currentProgress = Mathf.CeilToInt(_progressFill.fillAmount * progressMax);
		// Required XP rounds up to the next hundred, so 250 shows as 300; a fill of 0.5 then reads
		// 125/300, while a full bar reads 300/300.
		int nextXPTick = Mathf.CeilToInt(progressMax / 100.0f) * 100; // Round up to the next hundred
		if(_progressFill.fillAmount == 1.0f)
		{
			currentProgress = nextXPTick;
		}
		string progressString = currentProgress + "/" + nextXPTick;
		for(int i = 0; i < _progressTexts.Length; i++)
		{
			_progressTexts[i].text = progressString;
		}
	}

	IEnumerator ShowPaneRoutine(bool show)
	{
		Vector2 containerStartPos = _progressContainerTweenOut.anchoredPosition;
		Vector2 containerEndPos = _progressContainerTweenIn.anchoredPosition;
		float timer = 0;
		while(timer < _showBarTime)
		{
			timer += Time.deltaTime;
			float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _showBarTime);
			// Hiding runs the same curve backwards, and LerpUnclamped lets curve values outside 0
			// to 1 overshoot the end positions.
			if(!show) alpha = 1 - alpha;
			_paneRect.anchoredPosition = Vector2.LerpUnclamped(containerStartPos, containerEndPos, alpha);
			yield return null;
		}
	}

	void OnDisable()
	{
		// Reset for the next time the panel is shown
		_experienceToAdd = 0;

		// Both checks keep teardown from touching managers that no longer exist.
		if(Singleton<CameraManager>.DoesExist())
		{
			Singleton<CameraManager>.instance.enableLens.RemoveRequestsWithContext(this);
		}

		if(Singleton<Trash>.DoesExist())
		{
			Trash.TakeOut();
		}
	}
}
