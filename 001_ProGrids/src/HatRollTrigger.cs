/*
 * Runs a hat vending machine. The prompt shows either the cost or the status. Interact then plays
 * a dialogue when every hat is owned, starts a roll when coins cover the cost or no roll has
 * happened yet, or else plays a deny sound. The roll coroutine first unlocks a hat and charges
 * coins, then stages a shaking box, an opening box that trails the player's head, and a hat that
 * flies onto the head. A progress counter keyed "HatShopRollForHats" records whether the first
 * roll has happened; below 1, the roll gives the Bowler hat and charges 5 coins. _interactRoutine
 * holds the running coroutine and blocks CanBeUsed until it is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HatRollTrigger : InteractTrigger
{
	[SerializeField] private Transform[] _shakeBoxes = null;
	[SerializeField] private float _shakeDist = 0.1f;
	[SerializeField] private float _shakeTime = 0.2f;
	[SerializeField] private int _numShakes = 5;
	[SerializeField] private Animator _lootBox = null;
	[SerializeField] private float _lootBoxOpenTime = 1f;
	[SerializeField] private float _lootBoxOffset = 0.5f;
	[SerializeField] private float _followHeadSpeed = 8f;
	[SerializeField] private float _hatFollowTime = 1.2f;
	[SerializeField] private float _hatFinishTime = 0.33f;
	private ScaleTween _lootBoxScaleTween;
	private Coroutine _interactRoutine;
	[SerializeField] private Transform _camFocusTarget = null;
	[SerializeField] private Transform _coinTarget = null;
	[SerializeField] private CameraSettings _camSettings = new CameraSettings();
	[SerializeField] private DialogueChunk[] _allHatsUnlockedDialogue = null;
	/// <summary>
	/// Set to 0 in Awake and refreshed from the hovering player's save in OnStartHover, so the
	/// prompt and Interact never see the initializer value.
	/// </summary>
	private int _cachedCoinCost = 5;

	public override string GetInteractionName()
	{
		// Without a hovering input, the prompt is empty.
		if (playerManualInput)
		{
			// Seeds the counter with 1 when the key is missing, so from then on Interact reads the
			// first roll as done.
			if (!AdventureManager.Progress.HasKey("HatShopRollForHats"))
				AdventureManager.Progress.Set("HatShopRollForHats", 1);

			int numRolls;
			AdventureManager.Progress.TryGetInt("HatShopRollForHats", out numRolls);

			PlayerSave saveData = playerManualInput.GetPlayer().GetInfo().saveData;

			if (saveData.AllHatsUnlocked() && numRolls > 0)
				return string.Format("{0}\n{1}",
					LocUtils.Translate("All Hats"),
					LocUtils.Translate("Unlocked"));

			// The red coin count appears only after the first roll; for example, 3 coins against a
			// cost of 8 reads "3/8 Coins". The first-roll prompt always shows 5.
			if (saveData.hatCoins < _cachedCoinCost && numRolls > 0)
				return string.Format("<color=red>{0}/{1} {2}</color>",
					saveData.hatCoins,
					_cachedCoinCost,
					LocUtils.Translate("Coins"));
			else
				return string.Format("{0}\n{1} {2}",
					LocUtils.Translate("Unlock Hat"),
					numRolls > 0 ? _cachedCoinCost : 5,
					LocUtils.Translate("Coins"));
		}
		else
			return string.Empty;
	}

	public override bool CanBeUsed(PlayerManualInput input)
	{
		return base.CanBeUsed(input) && _interactRoutine == null;
	}

	public override GameSound GetInteractSound()
	{
		return playerManualInput ? GameSound.SFX_UI_Confirm : GameSound.SFX_UI_Click;
	}

	private void Awake()
	{
		_cachedCoinCost = 0;
		_lootBox.gameObject.SetActive(false);
		_lootBoxScaleTween = _lootBox.GetComponent<ScaleTween>();
	}

	public override Coroutine Interact(PlayerManualInput input)
	{
		// A count of at least 1 means the first roll is done; below that, a roll is allowed
		// whatever the coin total.
		bool hasRolled = AdventureManager.Progress.GetInt("HatShopRollForHats") >= 1;
		PlayerSave playerSave = input.GetPlayer().GetInfo().saveData;

		// Order matters: the all-unlocked dialogue wins first, then a roll. In the deny branch no
		// routine starts, so null is returned.
		if (playerSave.AllHatsUnlocked() && hasRolled)
			_interactRoutine = StartCoroutine(AllUnlockedRoutine());
		else if (playerSave.hatCoins >= _cachedCoinCost || !hasRolled)
			_interactRoutine = StartCoroutine(RollHatRoutine(input.GetPlayer()));
		else
			GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);

		// Runs in every branch, which marks the trigger used and plays the interact sound.
		base.Interact(input);
		return _interactRoutine;
	}

	public override void OnStartHover(Transform inHoverTarget)
	{
		base.OnStartHover(inHoverTarget);

		// Reads the cost here so the prompt and the coin check in Interact both use the hovering
		// player's value.
		_cachedCoinCost = PlayerSave.GetHatUnlockCost(playerManualInput.GetPlayer().GetInfo().saveData);
	}

	private IEnumerator AllUnlockedRoutine()
	{
		DialogueData dialogue = new DialogueData(_allHatsUnlockedDialogue);
		dialogue.target = _camFocusTarget;
		dialogue.voiceEvent = GameSound.SFX_UI_Dialogue_Robot;
		yield return UIManager.GetPanel<PanelDialogue>().ReadDialogue(dialogue);

		// Cleared only after the dialogue ends, which keeps CanBeUsed false meanwhile.
		_interactRoutine = null;
	}

	private IEnumerator RollHatRoutine(Player player)
	{
		// Setup
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
		// Both requests use this object as context, so RemoveRequestsWithContext releases them at
		// either exit.
		player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
		// Bowler is the fixed hat for the first roll; later rolls pick from the remaining hats.
		HatType unlockHatType = HatType.Bowler;
		bool hasRolled = AdventureManager.Progress.GetInt("HatShopRollForHats") >= 1;

		// Choose and unlock hat
		if (hasRolled)
		{
			List<HatType> hats = new List<HatType>((HatType[])Enum.GetValues(typeof(HatType)));
			// Drops hats already unlocked; i-- re-checks the index that the next element shifts
			// into.
			for (int i = 0; i < hats.Count; i++)
				if (player.GetInfo().saveData.IsHatUnlocked(hats[i]))
					hats.RemoveAt(i--);
			// None and Random leave the pool, and so does Bowler, which is kept for the first
			// roll.
			hats.Remove(HatType.None);
			hats.Remove(HatType.Random);
			hats.Remove(HatType.Bowler);
			unlockHatType = WadeUtils.Random(hats);
		}
		// Stats below are counted only when UnlockHat returns true.
		bool unlocked = player.GetInfo().saveData.UnlockHat(unlockHatType);

		// Gameplay stats
		if (unlocked)
		{
			player.GetInfo().UpdateStat(GameStats.HatsUnlocked, 1);
			player.GetInfo().UpdateStat(GameStats.AnythingsUnlocked, 1);
			if (player.GetInfo().saveData.AllHatsUnlocked())
				player.GetInfo().saveData.UpdateStat(GameStats.UnlockAllHats, 1);
		}

		// Change coins
		int coinCost = hasRolled ? -_cachedCoinCost : -5;
		// The cost is negated so the call deducts coins, and coins change before any animation
		// plays.
		yield return player.ChangeHatCoinsSlow(coinCost, _coinTarget);

		// Follow player with camera
		Transform playerMiddleSpine = player.GetBoneLocationTag(BoneLocation.SpineMiddle).transform;
		// The camera follows the middle spine, raised 0.7 units, under the override settings until
		// either exit.
		CameraManager.RegisterFollowTarget(playerMiddleSpine, Vector3.up * 0.7f);
		CameraManager.SetOverrideSettings(_camSettings, null);
		var playerFollowWidget = ScoreManager.GetPlayerFollowWidget(player);
		// Leaving here releases the camera, the pause and bottom-control requests and
		// _interactRoutine, and counts the roll.
		if (!playerFollowWidget)
		{
			CameraManager.DeregisterFollowTarget(playerMiddleSpine);
			CameraManager.SetOverrideSettings(null, null);
			player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
			if (GameManager.GSM.IsInState(GameStateType.HatShopTutorial))
				AdventureManager.Progress.SetRelative("HatShopRollForHats", 1);
			UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
			_interactRoutine = null;
			yield break;
		}
		// Hidden for the show and turned back on at the end.
		playerFollowWidget.gameObject.SetActive(false);

		// Start loot box shaking
		GameSounds.PostEvent(GameSound.SFX_OW_HatMachine, gameObject);
		StartCoroutine(ShakeRoutine());
		// Waits 70% of the whole shake: with 0.2 s shakes times 5 that is 0.7 s, so the box opens
		// while the last 0.3 s of shaking still runs.
		yield return new WaitForSeconds(_shakeTime * _numShakes * 0.7f);

		// Open loot box
		_lootBox.gameObject.SetActive(true);
		_lootBox.SetTrigger("Open");

		// Scale down loot box
		_lootBoxScaleTween.ResetToDefault();

		Transform playerHead = player.GetBoneLocationTag(BoneLocation.Head).transform;
		// Runs alongside for _lootBoxOpenTime, pulling the box toward a point above the head.
		StartCoroutine(BoxOpenRoutine(playerHead));

		// Waiting the open time minus the tween length makes the scale-down end at
		// _lootBoxOpenTime; with 1 s and a 0.25 s tween, the wait is 0.75 s.
		yield return new WaitForSeconds(_lootBoxOpenTime - _lootBoxScaleTween.GetTweenTime());
		yield return _lootBoxScaleTween.Play(true);

		// Hide empty loot box
		GameSounds.PostEvent(GameSound.SFX_Misc_ScoreGoal, _lootBox.gameObject);
		Tweakables.VFX.confetti.Spawn(ObjectPool.instance.transform, _lootBox.transform.position);
		_lootBox.gameObject.SetActive(false);

		// Create hat to unlock instance
		HatTag unlockHatPrefab = PlayerManager.GetHatsPrefab(unlockHatType);
		// A temporary copy used only for the show; it is destroyed once the real hat is set.
		HatTag unlockHat = UnityEngine.Object.Instantiate(unlockHatPrefab);
		unlockHat.transform.position = playerHead.position + Vector3.up * _lootBoxOffset;
		unlockHat.transform.rotation = Quaternion.Euler(15f, 210f, 0f);

		WidgetTextFollowTarget textFollowTarget = Tweakables.UI.textFollowPrefab.Spawn(UIManager.GetWorldUICanvas().transform);
		textFollowTarget.SetTarget(unlockHat.transform, Vector3.down * 0.5f + Vector3.forward * 0.3f);
		textFollowTarget.SetText(WadeUtils.SplitIntoWordsByCase(unlockHat.hatType.ToString()));
		// Keeps the pooled text widget's original size so it can be restored before recycling.
		float prevSize = textFollowTarget.GetTexts()[0].fontSize;
		textFollowTarget.SetSize(0.65f, true);

		// Show hat to unlock above loot box
		GameObject radialGlow = Tweakables.VFX.radialGlow.Spawn(unlockHat.transform, Vector3.zero);
		float hatTimer = 0f;
		// For _hatFollowTime the hat trails a point _lootBoxOffset above the head, just as the box
		// did.
		while (hatTimer < _hatFollowTime)
		{
			hatTimer += Time.deltaTime;

			// Follow player head
			Vector3 toHead = playerHead.position + Vector3.up * _lootBoxOffset - unlockHat.transform.position;
			// The step is toHead scaled by the smaller of the distance and _followHeadSpeed times
			// deltaTime.
			unlockHat.transform.position += toHead * Mathf.Min(toHead.magnitude, _followHeadSpeed * Time.deltaTime);

			yield return null;
		}

		// Prepare to lerp from end of follow to final spot
		Vector3 hatStartPos = unlockHat.transform.position;
		Quaternion hatStartRot = unlockHat.transform.rotation;
		Vector3 hatStartScale = unlockHat.transform.localScale;
		Player.HatPose hatPose = new Player.HatPose();

		hatTimer = 0f;
		while (hatTimer < _hatFinishTime)
		{
			hatTimer += Time.deltaTime;
			// alpha can pass 1 on the last frame; Unity's Vector3.Lerp and Quaternion.Lerp clamp
			// it, so the hat lands exactly on the end pose.
			float alpha = hatTimer / _hatFinishTime;

			// The end pose is recomputed each frame from the head, so it tracks a moving head.
			Vector3 newPos = Vector3.Lerp(hatStartPos, playerHead.position + hatPose.localPosition, alpha);
			Quaternion endRot = playerHead.rotation * hatPose.localRotation;
			Quaternion newRot = Quaternion.Lerp(hatStartRot, endRot, alpha);

			unlockHat.transform.SetPositionAndRotation(newPos, newRot);

			// The target scale is the head's local scale multiplied per axis by the pose scale.
			Vector3 hatScale = playerHead.localScale;
			hatScale.Scale(hatPose.localScale);
			unlockHat.transform.localScale = Vector3.Lerp(hatStartScale, hatScale, alpha);

			yield return null;
		}

		// Change to final hat
		player.SetHat(unlockHatType);
		GameSounds.PostEvent(GameSound.SFX_OW_HatPlacement, player.GetPhysics().GetSausage().gameObject);

		Destroy(unlockHat.gameObject);
		radialGlow.Recycle();
		
		textFollowTarget.SetSize(prevSize, false);
		textFollowTarget.Recycle();
		// Makes the same releases as the early exit, in the same order, and also re-shows the
		// follow widget.
		CameraManager.DeregisterFollowTarget(playerMiddleSpine);
		CameraManager.SetOverrideSettings(null, null);
		playerFollowWidget.gameObject.SetActive(true);
		player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
		if (GameManager.GSM.IsInState(GameStateType.HatShopTutorial))
			AdventureManager.Progress.SetRelative("HatShopRollForHats", 1);
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);

		_interactRoutine = null;
	}

	/// <summary>
	/// Shakes each box along its right axis around its starting position. Each of _numShakes cycles
	/// lasts _shakeTime and traces one sine period, with amplitude _shakeDist scaled by an ease-out
	/// curve on overall progress.
	/// </summary>
	private IEnumerator ShakeRoutine()
	{
		Vector3[] boxInitPoses = new Vector3[_shakeBoxes.Length];
		for (int i = 0; i < boxInitPoses.Length; i++)
			boxInitPoses[i] = _shakeBoxes[i].position;

		for (int numShakes = 0; numShakes < _numShakes; numShakes++)
		{
			float shakeTimer = 0f;

			while (shakeTimer < _shakeTime)
			{
				shakeTimer += Time.deltaTime;

				for (int i = 0; i < _shakeBoxes.Length; i++)
				{
					Vector3 offset = _shakeBoxes[i].right * Mathf.Sin((shakeTimer / _shakeTime) * WadeUtils.TAU);

					// t is progress across all shakes; with 5 shakes of 0.2 s, at 0.1 s into shake
					// index 2 it is (0.4 + 0.1) / 1.0 = 0.5.
					float t = (numShakes * _shakeTime + shakeTimer) / (_numShakes * _shakeTime);
					float exponent = Tweakables.Common.easeOutCurve.Evaluate(t);

					_shakeBoxes[i].position = boxInitPoses[i] + offset * exponent * _shakeDist;
				}

				yield return null;
			}
		}
	}

	/// <summary>
	/// Moves the opened box toward a point above the player's head for _lootBoxOpenTime, using the
	/// same step rule as the hat follow.
	/// </summary>
	private IEnumerator BoxOpenRoutine(Transform playerHead)
	{
		float openTimer = 0f;
		while (openTimer < _lootBoxOpenTime)
		{
			openTimer += Time.deltaTime;

			// Stops once the head or the box has been destroyed, since nothing else watches this
			// coroutine.
			if (!playerHead || !_lootBox)
				yield break;

			// Follow player head
			Vector3 toHead = playerHead.position + Vector3.up * _lootBoxOffset - _lootBox.transform.position;
			_lootBox.transform.position += toHead * Mathf.Min(toHead.magnitude, _followHeadSpeed * Time.deltaTime);

			yield return null;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Drops the pause request if the object turns off mid-roll; guarded because UIManager may
		// already be gone.
		if (UIManager.DoesExist())
			UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
	}
}
