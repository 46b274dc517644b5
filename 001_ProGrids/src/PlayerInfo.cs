using System;
using InControl;
using UnityEngine;

/// <summary>
/// The record of one participant, human, bot or NPC: the device it plays on, its number, team,
/// character, skin, hat, save, score and a few first-time flags. It outlives the spawned Player,
/// which is rebuilt from it in every mode.
/// </summary>
[Serializable]
public class PlayerInfo
{
	/// <summary>
	/// Zero-based slot of the participant; names and spawn order use it.
	/// </summary>
	public int playerNumber = -1;

	/// <summary>
	/// Zero-based number among the bots, so each bot gets a distinct label.
	/// </summary>
	public int botNumber = -1;

	public TeamID teamID = TeamID.None;
	public HatType hat = HatType.None;
	public int score;

	/// <summary>
	/// Set for characters the adventure spawns and drives itself.
	/// </summary>
	public bool npc;

	/// <summary>
	/// A name shown in place of the default, e.g. the random three-letter name of a bot.
	/// </summary>
	public string nameOverride = string.Empty;

	/// <summary>
	/// Where the player stood in the overworld when it left for a level; used once on return.
	/// </summary>
	public PoseInfo? lastOverworldPose;

	/// <summary>
	/// First-time flags for the move hints of the arena modes.
	/// </summary>
	public bool hasJumped;
	public bool hasDashed;
	public bool hasPounded;

	/// <summary>
	/// The profile that collects this player's hats, coins and stats; null for bots and NPCs.
	/// </summary>
	public PlayerSave saveData;

	[SerializeField]
	private CharacterType _character = CharacterType.None;
	[SerializeField]
	private SkinData _skinData;

	private InputDevice _inputDevice;
	private bool _onceHadInput;
	private Guid _prevInputGUID = Guid.Empty;

	/// <summary>
	/// The character follows the skin whenever a skin is set, and can be set alone before a skin
	/// of it is chosen.
	/// </summary>
	public CharacterType character
	{
		get { return _character; }
		set { _character = value; }
	}

	public SkinData skinData
	{
		get { return _skinData; }
		set
		{
			_skinData = value;
			if (_skinData)
			{
				_character = _skinData.GetCharacter();
			}
		}
	}

	/// <summary>
	/// Setting a device remembers it, so the player can be given back the same controller when it
	/// is plugged in again after being pulled out.
	/// </summary>
	public InputDevice inputDevice
	{
		get { return _inputDevice; }
		set
		{
			_inputDevice = value;
			if (_inputDevice != null)
			{
				_onceHadInput = true;
				_prevInputGUID = _inputDevice.GUID;
			}
		}
	}

	/// <summary>
	/// The record a prefab or scene stores for its player (the serializer creates it this way):
	/// no device and no player number until the game assigns them.
	/// </summary>
	public PlayerInfo()
		: this(null, -1)
	{
	}

	/// <summary>
	/// A participant on a device, or a bot when the device is null.
	/// </summary>
	public PlayerInfo(InputDevice inInputDevice, int inPlayerNumber)
	{
		inputDevice = inInputDevice;
		playerNumber = inPlayerNumber;
	}

	/// <summary>
	/// A character in its default skin, as the adventure spawns its NPCs.
	/// </summary>
	public PlayerInfo(CharacterType inCharacter)
	{
		_character = inCharacter;
		if (PlayerManager.DoesExist())
		{
			skinData = PlayerManager.GetDefaultSkinData(inCharacter);
		}
	}

	public PlayerInfo(CharacterType inCharacter, SkinType inSkinType)
	{
		_character = inCharacter;
		if (PlayerManager.DoesExist())
		{
			skinData = PlayerManager.GetSkinData(inSkinType);
		}
	}

	public PlayerInfo(SkinData inSkinData)
	{
		skinData = inSkinData;
	}

	/// <summary>
	/// Lets callers write if (info) as a null check.
	/// </summary>
	public static implicit operator bool(PlayerInfo playerInfo)
	{
		return playerInfo != null;
	}

	public bool HasInputDevice()
	{
		return _inputDevice != null;
	}

	/// <summary>
	/// True once any device has been set, even if it was pulled out since.
	/// </summary>
	public bool GetOnceHadInput()
	{
		return _onceHadInput;
	}

	/// <summary>
	/// The id of the last device this player used.
	/// </summary>
	public Guid GetPrevInputGUI()
	{
		return _prevInputGUID;
	}

	/// <summary>
	/// Humans are the players that play or played on a device; a pulled controller does not turn
	/// them into bots.
	/// </summary>
	public bool IsHuman()
	{
		return !npc && (HasInputDevice() || _onceHadInput);
	}

	/// <summary>
	/// Short label for tokens, cursors and name tags: the override, else "P1" for humans, the
	/// character for NPCs and "CPU1" for bots.
	/// </summary>
	public string GetShortName()
	{
		if (!string.IsNullOrEmpty(nameOverride))
		{
			return nameOverride;
		}

		if (npc)
		{
			return _character.ToString();
		}

		if (IsHuman())
		{
			return "P" + (playerNumber + 1);
		}

		return "CPU" + (Mathf.Max(botNumber, 0) + 1);
	}

	/// <summary>
	/// Full name for menus: the profile name of a human, else the short name.
	/// </summary>
	public string GetDisplayName()
	{
		if (IsHuman())
		{
			if (saveData && !string.IsNullOrEmpty(saveData.GetName()))
			{
				return saveData.GetName();
			}

			return "Player " + (playerNumber + 1);
		}

		return GetShortName();
	}

	/// <summary>
	/// Adds to a stat of this player's profile and, for humans, to the game-wide stats.
	/// </summary>
	public void UpdateStat(GameStats inStat, float inValue = 1)
	{
		if (saveData)
		{
			saveData.UpdateStat(inStat, inValue);
		}

		if (IsHuman() && PlatformServices.DoesExist())
		{
			PlatformServices.GetGameSave().UpdateStat(inStat, inValue);
		}
	}
}
