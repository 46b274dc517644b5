using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;

/// <summary>
/// The dialogue box. ReadDialogue shows a dialogue one chunk at a time: each line types out at the
/// speed set in the menu settings, the reader's Action1 first completes the line and then moves
/// on, and a Choice chunk lists its responses until the reader picks one (recorded in the chunk's
/// chosenResponseID). The coroutine ReadDialogue returns ends once the last chunk has been read,
/// and the panel closes when no other dialogue is waiting.
/// </summary>
public class PanelDialogue : PanelBase
{
	[SerializeField]
	private TextMeshProUGUI _dialogueText;
	[SerializeField]
	private TextMeshProUGUI _speakerNameText;
	/// <summary>
	/// Shown once a line has finished typing, to tell the reader input moves on.
	/// </summary>
	[SerializeField]
	private GameObject _continueIndicator;
	/// <summary>
	/// Cloned beside itself once per response of a Choice chunk; kept inactive.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI _responseTemplate;
	[SerializeField]
	private Color _responseColor = Color.white;
	[SerializeField]
	private Color _selectedResponseColor = Color.yellow;
	/// <summary>
	/// How far the stick must be pushed up or down to move the response selection by one.
	/// </summary>
	[SerializeField]
	private float _stickSelectThreshold = 0.5f;
	/// <summary>
	/// A voice sound is posted every this many typed letters.
	/// </summary>
	[SerializeField]
	private int _lettersPerVoiceSound = 3;

	private List<LocDynamicReplace> _dynamicReplaces = new List<LocDynamicReplace>();
	private List<TextMeshProUGUI> _spawnedResponses = new List<TextMeshProUGUI>();

	private MenuSettings.TextSpeed _textSpeed = MenuSettings.TextSpeed.Fast;
	private MenuSettings.TextSize _textSize = MenuSettings.TextSize.Medium;
	private float _baseFontSize;
	private bool _hasBaseFontSize;

	private bool _isReading;
	private int _waitingReads;
	private bool _pageBackRequested;

	#region Settings
	/// <summary>
	/// Scales the dialogue text from its authored size by the option's factor in Tweakables.UI.
	/// </summary>
	public void SetTextSize(MenuSettings.TextSize textSize)
	{
		_textSize = textSize;
		if (!_dialogueText)
		{
			return;
		}

		if (!_hasBaseFontSize)
		{
			_baseFontSize = _dialogueText.fontSize;
			_hasBaseFontSize = true;
		}

		_dialogueText.fontSize = _baseFontSize * Tweakables.UI.textSizeModOptions[(int)_textSize];
	}

	/// <summary>
	/// The seconds per typed letter come from Tweakables.UI.textSpeedOptions.
	/// </summary>
	public void SetTextSpeed(MenuSettings.TextSpeed textSpeed)
	{
		_textSpeed = textSpeed;
	}

	/// <summary>
	/// The menu settings only report changes, so the saved values are read again whenever a
	/// dialogue starts.
	/// </summary>
	private void ApplyMenuSettings()
	{
		if (Singleton<PlatformServices>.DoesExist() && PlatformServices.GetGameSave() != null)
		{
			MenuSettings settings = PlatformServices.GetGameSave().GetSettings();
			if (settings != null)
			{
				_textSpeed = settings.textSpeed;
				_textSize = settings.textSize;
			}
		}

		SetTextSize(_textSize);
	}
	#endregion // Settings

	#region Dynamic Replaces
	/// <summary>
	/// From now on, the key (e.g. "{ADVENTUREDAY}") is replaced with the value in every line read,
	/// until the requests of the same context are removed.
	/// </summary>
	public void RequestDynamicReplace(LocDynamicReplace dynamicReplace)
	{
		_dynamicReplaces.Add(dynamicReplace);
	}

	public void RemoveDynamicReplacesWithContext(object context)
	{
		_dynamicReplaces.RemoveAll(dynamicReplace => dynamicReplace.context == context);
	}

	/// <summary>
	/// Translates the line, then fills in the dynamic replaces (requested first, applied first).
	/// </summary>
	private string GetDisplayText(string dialogue)
	{
		if (string.IsNullOrEmpty(dialogue))
		{
			return string.Empty;
		}

		string text = LocUtils.Translate(dialogue);
		for (int i = 0; i < _dynamicReplaces.Count; i++)
		{
			if (!string.IsNullOrEmpty(_dynamicReplaces[i].key))
			{
				text = text.Replace(_dynamicReplaces[i].key, _dynamicReplaces[i].value ?? string.Empty);
			}
		}

		return text;
	}
	#endregion // Dynamic Replaces

	#region Reading
	/// <summary>
	/// Reads the dialogue with the data's camera framing: the target (if any) is followed with the
	/// data's offset and weight, the camera settings override the current ones, the speaker turns
	/// to the look target, and the data's voice sound replaces the speaker's. The camera is put back
	/// as it was afterwards.
	/// </summary>
	public Coroutine ReadDialogue(DialogueData dialogueData)
	{
		return UIManager.instance.StartCoroutine(ReadDialogueRoutine(dialogueData.dialogue, dialogueData.facingMode, dialogueData));
	}

	/// <summary>
	/// Reads the chunks; with FacePlayer each speaker turns to the lead player, with FaceForward to
	/// the camera, and with Stay nobody turns.
	/// </summary>
	public Coroutine ReadDialogue(DialogueChunk[] dialogue, FacingMode facingMode = FacingMode.Stay)
	{
		return UIManager.instance.StartCoroutine(ReadDialogueRoutine(dialogue, facingMode, null));
	}

	/// <summary>
	/// Goes back one chunk in the dialogue being read (debug key); on the first chunk it starts
	/// that chunk again.
	/// </summary>
	public void PageDialogueBack()
	{
		if (_isReading)
		{
			_pageBackRequested = true;
		}
	}

	/// <summary>
	/// Runs on the UIManager, which stays active, so the routine callers wait on outlives the
	/// panel's own activation. Dialogues asked for while one is being read wait their turn.
	/// </summary>
	private IEnumerator ReadDialogueRoutine(DialogueChunk[] dialogue, FacingMode facingMode, DialogueData? dialogueData)
	{
		_waitingReads++;
		while (_isReading)
		{
			yield return null;
		}
		_waitingReads--;

		if (dialogue == null || dialogue.Length == 0)
		{
			yield break;
		}

		_isReading = true;
		_pageBackRequested = false;

		gameObject.SetActive(true);
		ApplyMenuSettings();

		CameraTarget cameraTarget = null;
		CameraSettings previousSettings = null;
		float? previousLookAngle = null;
		bool cameraChanged = dialogueData.HasValue && CameraManager.DoesExist();
		if (cameraChanged)
		{
			DialogueData data = dialogueData.Value;
			previousSettings = CameraManager.GetOverrideSettings();
			previousLookAngle = CameraManager.GetOverrideLookAngle();
			if (data.target)
			{
				cameraTarget = CameraManager.RegisterFollowTarget(data.target, data.offset, data.camWeight);
			}
			if (data.camSettings != null)
			{
				CameraManager.SetOverrideSettings(data.camSettings, null);
			}
			if (data.snap)
			{
				CameraManager.SnapToTarget();
			}
		}

		GameSound voiceOverride = dialogueData.HasValue ? dialogueData.Value.voiceEvent : GameSound.NONE;
		Transform lookTarget = dialogueData.HasValue ? dialogueData.Value.lookTarget : null;

		CharacterType lastSpeaker = CharacterType.None;
		int chunkIndex = 0;
		while (chunkIndex < dialogue.Length)
		{
			if (!gameObject.activeInHierarchy)
			{
				// Someone closed the panel (e.g. a state change); the dialogue ends here.
				break;
			}

			DialogueChunk chunk = dialogue[chunkIndex];
			PlayerNPCInput speaker = PlayerManager.DoesExist() ? PlayerManager.GetNPC(chunk.character, true) : null;

			if (speaker && chunk.character != lastSpeaker)
			{
				TurnSpeaker(speaker, facingMode, lookTarget);
			}
			lastSpeaker = chunk.character;

			if (speaker && chunk.emote != EmoteType.None)
			{
				speaker.PlayEmote(chunk.emote, chunk.loopEmote);
			}

			yield return ReadChunkRoutine(chunk, voiceOverride);

			if (speaker && chunk.emote != EmoteType.None && chunk.loopEmote)
			{
				speaker.StopEmote(chunk.emote);
			}

			if (_pageBackRequested)
			{
				_pageBackRequested = false;
				chunkIndex = Mathf.Max(0, chunkIndex - 1);
				lastSpeaker = CharacterType.None;
			}
			else
			{
				chunkIndex++;
			}
		}

		ClearResponses();

		if (cameraChanged && CameraManager.DoesExist())
		{
			if (cameraTarget)
			{
				CameraManager.RemoveFollowTarget(cameraTarget);
			}
			CameraManager.SetOverrideSettings(previousSettings, previousLookAngle);
			if (dialogueData.Value.snapBack)
			{
				CameraManager.SnapToTarget();
			}
		}

		_isReading = false;

		// The box stays up when another dialogue is waiting to be read.
		if (_waitingReads == 0)
		{
			gameObject.SetActive(false);
		}
	}

	private IEnumerator ReadChunkRoutine(DialogueChunk chunk, GameSound voiceOverride)
	{
		string text = GetDisplayText(chunk.dialogue);
		GameSound voice = voiceOverride != GameSound.NONE ? voiceOverride : GetVoiceSound(chunk.character);

		ClearResponses();
		if (_speakerNameText)
		{
			_speakerNameText.text = chunk.character == CharacterType.None ? string.Empty : chunk.character.ToString();
		}
		if (_continueIndicator)
		{
			_continueIndicator.SetActive(false);
		}

		// Type the line out. Input on the frame the chunk starts belongs to whatever opened it.
		int shown = 0;
		int lettersSinceVoice = 0;
		float letterTimer = 0f;
		SetShownText(text, 0);
		yield return null;
		while (shown < text.Length)
		{
			if (!gameObject.activeInHierarchy || _pageBackRequested)
			{
				yield break;
			}

			if (WasAdvancePressed())
			{
				shown = text.Length;
				SetShownText(text, shown);
				// The press that completed the line does not also move on.
				yield return null;
				break;
			}

			float secondsPerLetter = Tweakables.UI.textSpeedOptions[(int)_textSpeed];
			letterTimer += Time.unscaledDeltaTime;
			while (shown < text.Length && (secondsPerLetter <= 0f || letterTimer >= secondsPerLetter))
			{
				letterTimer -= secondsPerLetter;
				if (!char.IsWhiteSpace(text[shown]))
				{
					lettersSinceVoice++;
					if (lettersSinceVoice >= _lettersPerVoiceSound && voice != GameSound.NONE)
					{
						lettersSinceVoice = 0;
						GameSounds.PostEvent2D(voice);
					}
				}
				shown++;
			}
			SetShownText(text, shown);

			yield return null;
		}

		if (chunk.chunkType == DialogueChunk.ChunkType.Choice && chunk.responses != null && chunk.responses.Length > 0)
		{
			yield return ChooseResponseRoutine(chunk);
			yield break;
		}

		if (_continueIndicator)
		{
			_continueIndicator.SetActive(true);
		}

		while (!WasAdvancePressed())
		{
			if (!gameObject.activeInHierarchy || _pageBackRequested)
			{
				yield break;
			}
			yield return null;
		}

		if (_continueIndicator)
		{
			_continueIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Lists the responses with the first one selected; the reader moves the selection with the
	/// left stick (wrapping around) and picks with Action1.
	/// </summary>
	private IEnumerator ChooseResponseRoutine(DialogueChunk chunk)
	{
		SpawnResponses(chunk);

		int selected = 0;
		bool stickHeld = false;
		HighlightResponse(selected);

		while (true)
		{
			if (!gameObject.activeInHierarchy || _pageBackRequested)
			{
				yield break;
			}

			if (WasAdvancePressed())
			{
				break;
			}

			float stickY = GetReaderStickY();
			if (Mathf.Abs(stickY) >= _stickSelectThreshold)
			{
				if (!stickHeld)
				{
					// Up on the stick moves up the list, i.e. to the previous response.
					int step = stickY > 0f ? -1 : 1;
					selected = (selected + step + chunk.responses.Length) % chunk.responses.Length;
					HighlightResponse(selected);
					GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
				}
				stickHeld = true;
			}
			else
			{
				stickHeld = false;
			}

			yield return null;
		}

		chunk.chosenResponseID = selected;
		ClearResponses();
	}

	private void SetShownText(string text, int shownLetters)
	{
		if (_dialogueText)
		{
			_dialogueText.text = text.Substring(0, Mathf.Clamp(shownLetters, 0, text.Length));
		}
	}

	private void SpawnResponses(DialogueChunk chunk)
	{
		ClearResponses();
		if (!_responseTemplate)
		{
			return;
		}

		for (int i = 0; i < chunk.responses.Length; i++)
		{
			TextMeshProUGUI response = Instantiate(_responseTemplate, _responseTemplate.transform.parent);
			response.text = GetDisplayText(chunk.responses[i] != null ? chunk.responses[i].response : string.Empty);
			response.gameObject.SetActive(true);
			_spawnedResponses.Add(response);
		}
	}

	private void HighlightResponse(int selected)
	{
		for (int i = 0; i < _spawnedResponses.Count; i++)
		{
			_spawnedResponses[i].color = i == selected ? _selectedResponseColor : _responseColor;
		}
	}

	private void ClearResponses()
	{
		for (int i = 0; i < _spawnedResponses.Count; i++)
		{
			if (_spawnedResponses[i])
			{
				Destroy(_spawnedResponses[i].gameObject);
			}
		}
		_spawnedResponses.Clear();

		if (_responseTemplate)
		{
			_responseTemplate.gameObject.SetActive(false);
		}
	}
	#endregion // Reading

	#region Speaker
	/// <summary>
	/// The speaker's voice is the SFX_UI_Dialogue_ sound named after its character, if there is one.
	/// </summary>
	private static GameSound GetVoiceSound(CharacterType character)
	{
		GameSound voice;
		if (character != CharacterType.None && Enum.TryParse("SFX_UI_Dialogue_" + character, out voice))
		{
			return voice;
		}

		return GameSound.NONE;
	}

	private void TurnSpeaker(PlayerNPCInput speaker, FacingMode facingMode, Transform lookTarget)
	{
		Vector3 speakerPos = speaker.GetPlayer().GetPhysics().transform.position;
		Vector3? lookAt = null;

		if (lookTarget)
		{
			lookAt = lookTarget.position;
		}
		else if (facingMode == FacingMode.FacePlayer)
		{
			Player leadPlayer = PlayerManager.GetLeadPlayer();
			if (leadPlayer)
			{
				lookAt = leadPlayer.GetPhysics().transform.position;
			}
		}
		else if (facingMode == FacingMode.FaceForward && CameraManager.DoesExist())
		{
			lookAt = CameraManager.instance.transform.position;
		}

		if (!lookAt.HasValue)
		{
			return;
		}

		Vector3 lookDirection = lookAt.Value - speakerPos;
		lookDirection.y = 0f;
		if (lookDirection.sqrMagnitude > Mathf.Epsilon)
		{
			speaker.TweenLookDirection(lookDirection.normalized);
		}
	}
	#endregion // Speaker

	#region Input
	/// <summary>
	/// The reader is the lead player, or else the first human player with a controller. With no
	/// such player, any device reads.
	/// </summary>
	private InputDevice GetReaderDevice()
	{
		if (!PlayerManager.DoesExist())
		{
			return null;
		}

		Player leadPlayer = PlayerManager.GetLeadPlayer();
		if (leadPlayer && leadPlayer.GetInfo().HasInputDevice())
		{
			return leadPlayer.GetInfo().inputDevice;
		}

		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < playerInfos.Count; i++)
		{
			if (playerInfos[i].IsHuman() && playerInfos[i].HasInputDevice())
			{
				return playerInfos[i].inputDevice;
			}
		}

		return null;
	}

	private bool WasAdvancePressed()
	{
		// The dialogue waits under the pause menu.
		if (GameManager.GSM.IsStateActive(GameStateType.PauseMenu))
		{
			return false;
		}

		InputDevice reader = GetReaderDevice();
		if (reader != null)
		{
			return reader.Action1.WasPressed;
		}

		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			if (InputManager.Devices[i].Action1.WasPressed)
			{
				return true;
			}
		}

		return false;
	}

	private float GetReaderStickY()
	{
		InputDevice reader = GetReaderDevice();
		if (reader != null)
		{
			return reader.LeftStick.Vector.y;
		}

		float stickY = 0f;
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			float deviceY = InputManager.Devices[i].LeftStick.Vector.y;
			if (Mathf.Abs(deviceY) > Mathf.Abs(stickY))
			{
				stickY = deviceY;
			}
		}

		return stickY;
	}
	#endregion // Input
}
