/*
 * Letter-by-letter name entry for one player slot, driven by that player's left stick and confirm
 * button. Vertical input changes the selected letter, and horizontal input moves the selection
 * with wrap-around; each move starts a shared input cooldown. Every letter change checks the name
 * against existing player saves and shows either the confirm or the invalid indicator. Confirm
 * stores the name in a new save, registers it and moves the slot on to character picking.
 * SetOwnerSlot must be called before Update runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class WidgetPlayerSelectNameEntry : EvreNix
{
	WidgetPlayerSlot _ownerSlotWidget;

	int _selectedIndex;
	float _lastInputTime;

	[SerializeField]
	WidgetPlayerSelectNameEntryLetter[] _nameEntryLetters = null;
	[SerializeField]
	GameObject _confirmGO = null;
	[SerializeField]
	ScaleTween _invalidTween = null;
	bool _validEntry = true;



	public void SetOwnerSlot(WidgetPlayerSlot ownerSlot)
	{
		_ownerSlotWidget = ownerSlot;
	}

	void Awake()
	{
		for (int i = 0; i < _nameEntryLetters.Length; i++)
		{
			_nameEntryLetters[i].LetterChangedCallback += OnLetterChanged;
		}
		// Runs once so the indicators match the starting letters before any change is made.
		OnLetterChanged();

		_nameEntryLetters[_selectedIndex].Select();
	}

	void OnEnable()
	{
		// Each enable restarts at the first letter, deselects all letters and clears the cooldown.
		_selectedIndex = 0;
		_lastInputTime = 0f;
		for (int i = 0; i < _nameEntryLetters.Length; i++)
		{
			_nameEntryLetters[i].Deselect();
		}
		_nameEntryLetters[_selectedIndex].Select();
		OnLetterChanged();
	}

	void Update()
	{
		bool onInputCooldown = (Time.time - _lastInputTime < Tweakables.UI.inputCooldownTime);
		PlayerInfo info = _ownerSlotWidget.GetPlayerInfo();
		if (info && info.HasInputDevice() && !onInputCooldown)
		{
			Vector2 inputVec = info.inputDevice.LeftStick.Vector;
			// Vertical input wins over horizontal in the same frame. It must pass |y| > 0.4 to
			// act, so the 0.3 check only picks the direction.
			if (Mathf.Abs(inputVec.y) > 0.4f)
			{
				MoveDirection moveDir = (inputVec.y > 0.3f ? MoveDirection.Up : MoveDirection.Down);
				_nameEntryLetters[_selectedIndex].Move(moveDir);
				GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
				_lastInputTime = Time.time;
			}
			else if (Mathf.Abs(inputVec.x) > 0.4f)
			{
				_nameEntryLetters[_selectedIndex].Deselect();
				// Sign plus Repeat wraps the index. With 3 letters, index 2 + 1 = 3 becomes 0, and
				// 0 - 1 = -1 becomes 2.
				_selectedIndex += (int)Mathf.Sign(inputVec.x);
				_selectedIndex = (int)Mathf.Repeat(_selectedIndex, _nameEntryLetters.Length);
				_nameEntryLetters[_selectedIndex].Select();
				GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
				_lastInputTime = Time.time;
			}
			// Confirm is read only outside the cooldown, and it can fire in the same frame as a
			// move.
			if (info.inputDevice.Action1.WasPressed)
			{
				Confirm();
			}
		}
	}

	string GetEntry()
	{
		string entry = string.Empty;
		for (int i = 0; i < _nameEntryLetters.Length; i++)
		{
			entry += _nameEntryLetters[i].GetChar();
		}
		return entry;
	}

	void CheckEntryValidity()
	{
		// Any exact match with an existing save's name makes the entry invalid. An empty save list
		// leaves it valid.
		string entry = GetEntry();
		_validEntry = true;
		List<PlayerSave> saves = PlatformServices.GetPlayerSaves();
		for (int i = 0; i < saves.Count; i++)
		{
			if (saves[i].GetName() == entry)
			{
				_validEntry = false;
				break;
			}
		}
	}

	void OnLetterChanged()
	{
		CheckEntryValidity();
		if (_validEntry)
		{
			_confirmGO.SetActive(true);
			_invalidTween.gameObject.SetActive(false);
		}
		else
		{
			_confirmGO.SetActive(false);
			_invalidTween.gameObject.SetActive(true);
		}
	}

	void Confirm()
	{
		// Validity is computed again here rather than taken from the last letter change.
		CheckEntryValidity();
		if (_validEntry)
		{
			PlayerInfo info = _ownerSlotWidget.GetPlayerInfo();
			// The new save is built from the player's previous save data plus the entered name,
			// then registered and written back to the slot.
			info.saveData = new PlayerSave(info.saveData, GetEntry());
			PlatformServices.RegisterSave(info.saveData);
			_ownerSlotWidget.SetInfo(info);
			_ownerSlotWidget.SetState(WidgetPlayerSlot.SlotState.PickCharacter);
			GameSounds.PostEvent2D(GameSound.SFX_UI_Confirm);
		}
		else
		{
			GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
			// An invalid name plays the deny sound and the invalid tween, and the slot state stays
			// as it is.
			_invalidTween.Play(true);
		}
	}
}
